/*
 * Carries the node affected by a change and the kind of change; the mode must not be None, while
 * the target is not checked for null.
 */
using System;

namespace O2Lib
{
	public class NodeModifiedEventArgs : EventArgs
	{
		readonly INode target;
		readonly NodeModifyModes modifyMode;

		public NodeModifiedEventArgs(INode target, NodeModifyModes modifyMode)
		{
			if (modifyMode == NodeModifyModes.None)
				throw new ArgumentException("modifyMode");

			this.target = target;
			this.modifyMode = modifyMode;
		}

		public INode Target
		{
			get { return this.target; }
		}

		public NodeModifyModes ModifyMode
		{
			get { return this.modifyMode; }
		}
	}
}
