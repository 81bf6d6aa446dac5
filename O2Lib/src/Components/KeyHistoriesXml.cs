/*
 * Root XML container for all node key histories, with the default file location under the user
 * directory.
 */
using System.Xml.Serialization;
using FrozenLib.Collections;
using FrozenLib.IO;

namespace O2Lib.Components
{
	public class KeyHistoriesXml
	{
		public static LocalPath DefaultFilePath
		{
			// The path is resolved against the user directory on each access.
			get { return LocalPath.UserDirectory[@"histories.xml"]; }
		}

		//============================================================

		public KeyHistoryXml[] Histories = EmptyArray<KeyHistoryXml>.Default;
	}
}
