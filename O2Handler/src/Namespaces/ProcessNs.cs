using O2Lib;
using O2Lib.Components;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace O2Handler.Namespaces
{
    [NamespaceModule]
    public class ProcessNs : NsNodeBase, ISubNodeLookupByNameId
    {
        public const string Namespace = "Process";
        public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);

        public ProcessNs()
            : base(Namespace)
        {
        }

        /// <summary>
        /// Each Process is disposed when enumeration moves past it, after the ProcessNode has been
        /// consumed, and the rest when enumeration ends early. A ProcessNode must therefore read
        /// whatever it needs from the process when it is created.
        /// </summary>
        protected override IEnumerable<INode> GetSubNodesOverride()
        {
            var processes = Process.GetProcesses();
            try
            {
                foreach (var process in processes)
                {
                    yield return new ProcessNode(this, process);
                    process.Dispose();
                }
            }
            finally
            {
                foreach (var process in processes)
                    process.Dispose();
            }
        }

        INode ISubNodeLookupByNameId.GetSubNodeByName(string nameId, DateTime time)
        {
            int processId;
            // Names must be decimal process ids. GetProcessById throws when no process has that
            // id, which is not caught here.
            if (!int.TryParse(nameId, out processId))
            {
                return null;
            }

            using (var process = Process.GetProcessById(processId))
            {
                return new ProcessNode(this, process);
            }
        }

        public static NodeId ProcessIdToNodeId(int processId)
        {
            // The inverse of the lookup: process id 1234 gives the sub-id "1234".
            return NamespaceId.CreateSubId(processId.ToString());
        }

    }
}
