/*
 * Gathers exporter modules from the extension assemblies plus the defaults. It fills one data
 * object with every representation those modules can produce for a set of nodes. Export resolves
 * the nodes, asks each module's info whether it supports all of them, and lets each supporting
 * module write into the same object. CopyToClipboard exposes this as a node method that puts the
 * result on the clipboard.
 */
using System;
using System.Diagnostics;
using System.Windows;
using FrozenLib;
using FrozenLib.Framework.ExtensionModule;
using O2Lib;

namespace O2Handler.Components
{
	public class DataObjectExporters
	{
		public static readonly NodeId NodeId = ApplicationNode.RootNodeId.CreateSubId("DataObjectExporter");
		public const string NodeName = "DataObjectExporter";
		public static readonly NodeId CmdId_CopyToClipboard = NodeId.CreateSubId("CopyToClipboard");
		public const string CmdName_CopyToClipboard = "CopyToClipboard";

		private readonly NodeResolver resolver;
		private readonly ModuleManager<IDataObjectExporter, DataObjectExporterInfo> modules = new ModuleManager<IDataObjectExporter, DataObjectExporterInfo>(typeof(DataObjectExporterAttribute), DataObjectExporterInfo.Create);
		public DataObjectExporters(NodeResolver resolver)
		{
			if (resolver == null)
			{
				throw new ArgumentNullException("resolver");
			}
			this.resolver = resolver;
			foreach (var asm in ExtensionModuleAssemblies.Get())
			{
				this.modules.AddModuleAssembly(asm);
			}
			this.modules.AddDefaultModules();
		}
		public IDataObject Export(INode[] nodes)
		{
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}
			// An empty node array yields an empty data object without consulting any module.
			IDataObject dataObject = new DataObject();
			if (nodes.Length == 0)
			{
				return dataObject;
			}
			for (int i = 0; i < nodes.Length; i++)
			{
				// Each node is replaced in the caller's own array by its link resolved at
				// LinkLevels.None, so modules see the resolved nodes.
				nodes[i] = this.resolver.ResolveLink(nodes[i], LinkLevels.None);
			}
			foreach (var module in modules.Modules)
			{
				try
				{
					if (module.Info.IsSupport(this.resolver, nodes))
					{
						module.GetModule(true).Export(this.resolver, nodes, dataObject);
					}
				}
				catch (Exception ex)
				{
					// A failing module is logged as a warning and skipped, so the remaining
					// modules still contribute their formats.
					Trace.TraceWarning(ex.Message);
				}
			}
			return dataObject;
		}
		[NodeMethod(NodeMethodModes.Basic, CmdName_CopyToClipboard)]
		public void CopyToClipboard(INode[] nodes)
		{
			// The WPF Clipboard must be called on an STA thread.
			Clipboard.SetDataObject(this.Export(nodes));
		}
	}
}
