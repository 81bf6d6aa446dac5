/*
 * Holds the marker attribute for importer modules, the result set an importer returns, and the
 * validated info record that DataObjectImporters uses to match formats and order importers by
 * level ids.
 */
using System;
using FrozenLib;

namespace O2Handler
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataObjectImporterAttribute : Attribute
    {
    }

    public class ImportedCmdInfoSet
    {
        public CmdInfoPicking[] Items;

        /// <summary>
        /// Keeps the given array as it is; DataObjectImporters.Import later flattens it together
        /// with the other sets of the same tier.
        /// </summary>
        public ImportedCmdInfoSet(params CmdInfoPicking[] Items)
        {
            this.Items = Items;
        }
    }


    public class DataObjectImporterInfo : ValueClass<DataObjectImporterInfo>
    {
        public Guid Id;
        public string[] Formats;
        public Guid[] LowLevelIds;
        public Guid[] HighLevelIds;

        /// <summary>
        /// Copies the module's declared metadata and throws when IsValid fails, so every info that
        /// is created has non-null arrays and no null or empty format.
        /// </summary>
        public static DataObjectImporterInfo Create(IDataObjectImporter obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            var info = new DataObjectImporterInfo();
            info.Id = obj.Id;
            info.Formats = obj.Formats;
            info.LowLevelIds = obj.LowLevelIds;
            info.HighLevelIds = obj.HighLevelIds;
            if (!info.IsValid())
            {
                throw new Exception();
            }
            return info;
        }

        public bool IsValid()
        {
            if (Formats == null || LowLevelIds == null || HighLevelIds == null)
            {
                return false;
            }

            // Only the formats are checked entry by entry; the id arrays may be empty.
            foreach (var item in this.Formats)
            {
                if (item == null || item == string.Empty)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
