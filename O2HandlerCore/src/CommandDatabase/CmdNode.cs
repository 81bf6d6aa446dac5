/*
 * A command entry that points to another node id with a link level. Link changes notify the owner
 * through OnModify, ToXml adds both link fields to the shared ones, and opening the entry yields
 * the target id.
 */
using System.Diagnostics.CodeAnalysis;
using O2Lib;
using O2Lib.Namespaces;

namespace O2Handler.CommandDatabase
{
	public class CmdNode : CmdBase
	{
		NodeId linkTarget;
		LinkLevels linkLevel;

		public CmdNode(CmdDB db, CmdFolder parent, string name, NodeId linkTarget)
			: base(db, parent, name, FolderLevels.Command)
		{
			this.linkTarget = linkTarget;
			this.linkLevel = LinkLevels.Base;

			OnInit();
		}

		public CmdNode(CmdDB db, CmdFolder parent, CmdNodeXml data)
			: base(db, parent, data)
		{
			this.linkTarget = data.LinkTarget.ToNodeId();
			this.linkLevel = data.LinkLevel;

			OnInit();
		}

		#region properties
		[NodeProperty]
		public NodeId LinkTarget
		{
			get
			{
				return linkTarget;
			}

			set
			{
				if (linkTarget != value)
				{
					linkTarget = value;
					OnModify();
				}
			}
		}

		[NodeProperty]
		public LinkLevels LinkLevel
		{
			get
			{
				return linkLevel;
			}

			set
			{
				if (linkLevel != value)
				{
					linkLevel = value;
					OnModify();
				}
			}
		}

		[NodeProperty]
		protected CmdInfo CommandInfo
		{
			get
			{
				// Built afresh on each read from the current name, target and level.
				return new CmdInfo(this.Name, this.LinkTarget, this.LinkLevel);
			}
		}

		#endregion

		#region Xml

		public CmdNodeXml ToXml()
		{
			var xml = new CmdNodeXml();
			
			SetToXml(xml);

			xml.LinkTarget = NodeId.ToXml(linkTarget);
			xml.LinkLevel = LinkLevel;

			return xml;
		}
		#endregion
		#region commands

		[NodeMethod(NodeMethodModes.OpenCurrent)]
		NodeId Open()
		{
			// Local File のような特殊な Id に対応する為
			return linkTarget;
		}
		#endregion

		/// <summary>
		/// Any folder is accepted, but MoveTo still throws for a node that has no owner.
		/// </summary>
		public override bool CanMoveTo(CmdFolder target)
		{
			return true;
		}
	}
}
