/*
 * Describes a command to register: a name, the id of the node it links to, a link level and a
 * description. These descriptions are saved to and loaded from files through IOUtility, and turned
 * into pick lists for a source. For XML, LinkTarget is skipped and the id goes through
 * LinkTargetXml as a NodeIdXml. CmdInfoPicking.Create binds a verb with its arguments. It then
 * follows temporary nodes toward their source until it reaches a node that supplies its own
 * picking list, or one it can describe with a single new CmdInfo.
 */
using System;
using System.Xml.Serialization;
using FrozenLib;
using FrozenLib.IO;
using O2Lib;

namespace O2Handler
{
	[Serializable]
	public class CmdInfo
	{
		public const string FileExtension = ".o2cmd";
		#region Property
		[XmlIgnore]
		public NodeId LinkTarget
		{
			get { return this.linkTarget; }
			set { this.linkTarget = value; }
		}
		public NodeIdXml LinkTargetXml
		{
			get { return NodeId.ToXml(this.linkTarget); }
			set { this.linkTarget = NodeIdXml.ToNodeId(value); }
		}
		public LinkLevels LinkLevel
		{
			get { return this.linkLevel; }
			set { this.linkLevel = value; }
		}
		#endregion
		#region Field
		public string Name;
		private NodeId linkTarget;
		/// <summary>
		/// Defaults to Source, so the parameterless constructor used for deserialization and the
		/// two-argument constructor both yield Source links.
		/// </summary>
		private LinkLevels linkLevel = LinkLevels.Source;
		public string Description = string.Empty;
		#endregion
		public CmdInfo()
		{ }
		public CmdInfo(string name, NodeId linkTarget)
			: this(name, linkTarget, LinkLevels.Source)
		{ }
		public CmdInfo(string name, NodeId linkTarget, LinkLevels linkLevel)
		{
			this.Name = name;
			this.linkTarget = linkTarget;
			this.linkLevel = linkLevel;
		}
		
		/// <summary>
		/// Only Name and the target are required; Description and LinkLevel always hold some value.
		/// </summary>
		public bool IsValid()
		{
			return this.Name != null
				&& this.linkTarget != null;
		}

		public void SaveTo(LocalPath filePath)
		{
			IOUtility.SaveTo(this, filePath);
		}
		public static CmdInfo LoadFrom(LocalPath filePath)
		{
			return IOUtility.LoadFrom<CmdInfo>(filePath);
		}
	}
	public class CmdInfoPick : CmdInfo
	{
		#region Field
		public string SourceName = string.Empty;
		#endregion
		#region Constructor
		public CmdInfoPick()
		{ }
		/// <summary>
		/// Copies the four shared fields one by one; SourceName keeps its empty default unless the
		/// two-argument constructor sets it.
		/// </summary>
		public CmdInfoPick(CmdInfo value)
		{
			this.Name = value.Name;
			this.LinkTarget = value.LinkTarget;
			this.LinkLevel = value.LinkLevel;
			this.Description = value.Description;
		}
		public CmdInfoPick(CmdInfo value, string sourceName)
			: this(value)
		{
			this.SourceName = sourceName;
		}
		#endregion
	}
	public class CmdInfoPicking
	{
		#region Field
		public CmdInfoPick[] Items;
		#endregion
		#region Method
		public static CmdInfoPicking Create(NodeResolver resolver, NodeId id)
		{
			INode verb = resolver.GetNodeById(id);
			if (verb == null)
			{
				throw new Exception("登録可能なコマンドを取得できませんでした。");
			}
			return Create(resolver, verb);
		}
		public static CmdInfoPicking Create(NodeResolver resolver, INode verb)
		{
			// With no argument arrays, Bind works on the verb alone.
			return Create(resolver, verb, new INode[0][]);
		}
		public static CmdInfoPicking Create(NodeResolver resolver, INode verb, INode[][] args)
		{
			if (resolver == null)
			{
				throw new ArgumentNullException("resolver");
			}
			if (verb == null)
			{
				throw new ArgumentNullException("verb");
			}
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}
			// The final true is passed through to Bind; a null result means the verb could not be
			// bound and ends with an exception.
			INode cmd = resolver.Bind(verb, args, true);
			if (cmd == null)
			{
				throw new Exception("登録可能なコマンドを取得できませんでした。");
			}
			while (true)
			{
				CmdInfoPicking cip;
				// A node that has this property supplies its own picking list; a stored null is
				// treated as the node being non-registrable and throws.
				if (NodeProperties_O2HandlerCore.CommandInfoPicking.TryGetValue(cmd, out cip))
				{
					if (cip == null)
					{
						throw new Exception("登録可能なコマンドを取得できませんでした。");
					}
					return cip;
				}
				else if (NodeProperties.IsTemporary.GetValue(cmd))
				{
					// Resolves a temporary node one step toward its source and loops to check the
					// result again; reaching null ends the walk with an exception.
					cmd = resolver.ResolveLink(cmd, LinkLevels.Source, 1);
					if (cmd == null)
					{
						throw new Exception("一時的なコマンドのため、登録できません。");
					}
					continue;
				}
				// Heaviness is read from the original verb, while the stored id is that of the
				// resolved command.
				LinkLevels linkLevel = NodeProperties.IsHeavy.GetValue(verb) ? LinkLevels.High : LinkLevels.Source;
				return new CmdInfoPicking(new CmdInfo(resolver.BindName(verb, args), cmd.Id, linkLevel));
			}
		}
		#endregion
		#region Constructor
		public CmdInfoPicking()
		{ }
		public CmdInfoPicking(CmdInfoPick[] items)
		{
			this.Items = items;
		}
		public CmdInfoPicking(CmdInfo value)
		{
			this.Items = new CmdInfoPick[]{
				new CmdInfoPick(value),
			};
		}
		#endregion
		/// <summary>
		/// Requires at least one item; a zero-length array counts as invalid, the same as null.
		/// </summary>
		public bool IsValid()
		{
			return this.Items != null && this.Items.Length != 0;
		}
	}
}
