/*
 * Deep-cloneable settings for the command-line logic. The CmdLine setter rejects null.
 */
using System;
using FrozenLib;
using FrozenLib.IO.SerializableTypes;
using O2Lib.Components;

namespace O2Handler.Configs
{
	public class CmdLineLogicConfig : DeepCloneable<CmdLineLogicConfig>
	{
		CmdLineConfig cmdLine = new CmdLineConfig();
		public CmdLineConfig CmdLine
		{
			get
			{
				return cmdLine;
			}
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				cmdLine = value;
			}
		}

		/// <summary>
		/// Defaults to the command database root id, in XML form.
		/// </summary>
		public O2Lib.NodeIdXml DefaultTargetID = CommandDatabase.CmdDB.RootId.ToXml();

		int maxTabCount = 16;
		public int MaxTabCount
		{
			get
			{
				return maxTabCount;
			}
			set
			{
				maxTabCount = value;
			}
		}

		/// <summary>
		/// Three seconds by default; the setter rejects negative spans but accepts zero.
		/// </summary>
		TimeSpanXml selectedCompletedTimeout = TimeSpan.FromSeconds(3);
		public TimeSpanXml SelectedCompletedTimeout
		{
			get
			{
				return selectedCompletedTimeout;
			}
			set
			{
				if (value.Value < TimeSpan.Zero) {
					throw new ArgumentOutOfRangeException("value");
				}
				selectedCompletedTimeout = value;
			}
		}
	}
}
