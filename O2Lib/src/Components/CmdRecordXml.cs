/*
 * Serializable record pairing a keyword with its chosen result and last-use time.
 */
using System;

namespace O2Lib.Components
{
	public class CmdRecordXml
	{
		public string Key;
		public FinderResultXml Result;
		public DateTime LastUsed = DateTime.MinValue;
	}
}
