/*
 * Deep-cloneable settings holding two non-negative counts, defaulting to 1024 and 128, plus a
 * flag; the count setters reject negative values with ArgumentOutOfRangeException.
 */
using System;
using FrozenLib;

namespace O2Lib
{
	public class DeepFinderConfig : DeepCloneable<DeepFinderConfig>
	{
		public DeepFinderConfig() { }

		int usePriorityNodeCount = 1024;
		public int UsePriorityNodeCount
		{
			get { return usePriorityNodeCount; }
			set
			{
				// Zero passes; only negative values throw.
				if (value < 0) { throw new ArgumentOutOfRangeException("value"); }
				usePriorityNodeCount = value;
			}
		}

		int usePriorityFolderCount = 128;
		public int UsePriorityFolderCount
		{
			get { return usePriorityFolderCount; }
			set
			{
				if (value < 0) { throw new ArgumentOutOfRangeException("value"); }
				usePriorityFolderCount = value;
			}
		}

		public bool ContinueAtFoundOnCurrent = false;
	}
}
