using System;
using System.Diagnostics;
using FrozenLib.IO;
using O2Lib;

namespace O2Handler.Namespaces
{
	/// <summary>
	/// A running process, named by its process name, with its process id as the id name. Everything
	/// is read from the process at creation, since ProcessNs disposes the process right after.
	/// </summary>
	public class ProcessNode : NamedNodeBase
	{
		readonly LocalPath filePath;

		public ProcessNode(ProcessNs ns, Process process)
			: base(ns.Id, process.Id.ToString(), process.ProcessName)
		{
			// The main module cannot be read for system processes or processes of other users;
			// such a node has no file path.
			try { this.filePath = LocalPath.Parse(process.MainModule.FileName); }
			catch { }
		}

		[NodeProperty]
		protected LocalPath FilePath
		{
			get { return this.filePath; }
		}

		/// <summary>
		/// A process node lives only as long as its process.
		/// </summary>
		[NodeProperty]
		protected bool IsTemporary
		{
			get { return true; }
		}
	}
}
