/*
 * XML shape of the recent-command list, with an item array that is empty by default. Each item
 * holds a target id, full name, last use and heavy flag. Id and ID read and write the same field.
 */
using System;
using FrozenLib;
using FrozenLib.IO;

namespace O2Lib.Components {
	/// <summary>
	/// "Recents" 名前空間独自のXML。
	/// </summary>
	public class RecentsXml {
		/// <summary>
		/// 使用されるファイルのパス。
		/// </summary>
		public static LocalPath DefaultFilePath {
			get { return LocalPath.UserDirectory["recents.xml"]; }
		}

		public RecentsItemXml[] Items = FrozenLib.Collections.EmptyArray<RecentsItemXml>.Default;
	}

	/// <summary>
	/// "Recents"名前空間独自のXML&lt;Item&gt;要素。
	/// </summary>
	public class RecentsItemXml {
		public NodeIdXml Id;
		public bool IsHeavy;

		public NodeIdXml ID {
			get { return Id; }
			set { Id = value; }
		}

		/// <summary>
		/// Items failing this check are dropped when RecentsNs loads them.
		/// </summary>
		public bool IsValid() {
			return Id != null && FullName != null;
		}

		public string FullName = "";
		public DateTime LastUsed = DateTime.MinValue;
	}
}
