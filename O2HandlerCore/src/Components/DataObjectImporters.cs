/*
 * Gathers importer modules from the extension assemblies plus the defaults, sorts them into tiers
 * by the low-level and high-level ids each one declares, and imports an IDataObject such as
 * clipboard content by trying the tiers in order. Within a tier, every importer whose formats are
 * present in the data object is run. The first tier that yields at least one result set wins, and
 * its pickings are flattened into one array. An exception thrown by an importer is logged, and
 * that importer is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib;
using System.IO;
using FrozenLib.IO;
using O2Lib;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib.Collections;
using FrozenLib.Collections.Graph;
using System.Windows;

namespace O2Handler.Components
{
    public class DataObjectImporters
    {
        readonly ModuleManager<IDataObjectImporter, DataObjectImporterInfo> modules =
            new ModuleManager<IDataObjectImporter, DataObjectImporterInfo>(
                typeof(DataObjectImporterAttribute), DataObjectImporterInfo.Create);

        readonly NodeResolver resolver;

        /// <summary>
        /// Ordered tiers of module handles. Each inner array is non-empty and holds only handles of
        /// real modules.
        /// </summary>
        readonly ModuleManagerBase<IDataObjectImporter, DataObjectImporterInfo>.IModuleHandle[][] handlesList;

        public DataObjectImporters(NodeResolver resolver)
        {
            if (resolver == null) throw new ArgumentNullException("resolver");
            this.resolver = resolver;

            foreach (var assembly in ExtensionModuleAssemblies.Get())
            {
                modules.AddModuleAssembly(assembly);
            }
            modules.AddDefaultModules();

            var handles = modules.Modules.ToList();
            // Holds every id seen, including ids that are only referenced as low or high level. A
            // referenced id with no module keeps a null entry, so it still takes part in the graph
            // but is dropped from the tiers.
            var idtable = new Dictionary<Guid, ModuleManagerBase<IDataObjectImporter, DataObjectImporterInfo>.IModuleHandle>();
            var edges = new List<Edge<Guid>>();

            foreach (var handle in handles)
            {
                foreach (var id in handle.Info.LowLevelIds)
                {
                    idtable[id] = null;
                    // A low-level id is the target of an edge from this importer, and a high-level
                    // id points at it. OrderByEdge uses these edges to split the ids into ordered
                    // groups.
                    edges.Add(Edge.Make(handle.Info.Id, id));
                }

                foreach (var id in handle.Info.HighLevelIds)
                {
                    idtable[id] = null;
                    edges.Add(Edge.Make(id, handle.Info.Id));
                }
            }

            // Runs as a second pass so that a module's handle is not overwritten with null when
            // another module lists its id as one of its low-level or high-level ids.
            foreach (var handle in handles)
            {
                idtable[handle.Info.Id] = handle;
            }

            // Maps each ordered group of ids back to handles, removes the null placeholders and
            // drops groups that end up empty.
            this.handlesList = Graph.Create(idtable.Keys, edges)
                .OrderByEdge()
                .Select(i => i
                    .Select(j => idtable[j])
                    .Where(j => j != null)
                    .ToArray())
                .Where(i => i.Length > 0)
                .ToArray();
        }

        public CmdInfoPicking[] Import(IDataObject dataObject)
        {
            if (dataObject == null) throw new ArgumentNullException("dataObject");

            foreach (var handles in this.handlesList)
            {
                var importedSetList = new List<ImportedCmdInfoSet>();
                foreach (var handle in handles)
                {
                    if (!IsMatch(handle.Info, dataObject)) continue;

                    try
                    {
                        // A null result counts as no match, so the next importer in the tier still
                        // gets its turn.
                        ImportedCmdInfoSet importedSet = handle.GetModule(true).Import(this.resolver, dataObject);
                        if (importedSet != null)
                        {
                            importedSetList.Add(importedSet);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex);
                    }
                }

                // Stops at the first tier that produced anything; later tiers are not tried even
                // if their formats also match.
                if (importedSetList.Count > 0)
                {
                    return
                        importedSetList.SelectMany(i => i.Items).ToArray();
                }
            }

            // Returns null, not an empty array, when no tier produced a result.
            return null;
        }

        /// <summary>
        /// Returns true as soon as any one declared format is present. Passing autoConvert as true
        /// also accepts formats the data object can convert its data into.
        /// </summary>
        static bool IsMatch(DataObjectImporterInfo info, IDataObject dataObject)
        {
            foreach (var format in info.Formats)
            {
                if (dataObject.GetDataPresent(format, true))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// クリップボードからデータをインポートします。
        /// </summary>
        public CmdInfoPicking[] GetFromClipboard()
        {
            // Returns null when the clipboard gives no data object; otherwise runs the same tiered
            // import as Import.
            IDataObject clipData = Clipboard.GetDataObject();
            if (clipData == null) return null;

            return this.Import(clipData);
        }
    }
}
