/*
 * Claims file names ending in .o2cmd and turns each such file into a command pick by loading its
 * CmdInfo; files of this kind never carry a link target.
 */
using System;
using System.Xml.Serialization;
using FrozenLib.IO;
using O2Lib;
using System.Text.RegularExpressions;

namespace O2Handler.CommandDatabase
{
    [FileExtension]
    public class CmdFileExtension : IFileExtension
    {
        public Guid Id { get { return new Guid("6cbfd7e6-754d-404a-a5c2-6c39ba4773ca"); } }
        public Regex Name
        {
            get
            {
                return new Regex(@"\.o2cmd$", RegexOptions.Compiled);
            }
        }
        public double Priority
        {
            get { return 1; }
        }

        public bool HasLink { get { return false; } }

        public NodeId GetLink(LocalPath filePath)
        {
            return null;
        }

        /// <summary>
        /// Loads the command from the file and tags it with a fixed category label. Load errors are
        /// not caught here or in FileExtensions.GetCommand, so they reach that method's caller.
        /// </summary>
        public CmdInfoPick GetCommand(LocalPath filePath)
        {
            CmdInfo cmd = CmdInfo.LoadFrom(filePath);
            return new CmdInfoPick(cmd, "コマンド");
        }
    }
}
