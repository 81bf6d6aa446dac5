/*
 * Finds file-extension modules by file name and asks them, in the order the base lookup returns
 * them, whether a file has a link, what that link is, and which command it stands for. Each query
 * returns the first non-null answer, or null or false when no module gives one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FrozenLib.IO;
using O2Lib;
using FrozenLib.Framework.ExtensionModule;
using O2Lib.Components;

namespace O2Handler.Components
{
    public class FileExtensions : FromNameModules<IFileExtension, FileExtensionInfo>
    {
        public FileExtensions()
            : base(typeof(FileExtensionAttribute), FileExtensionInfo.Create)
        {
        }

        /// <summary>
        /// Reads HasLink from each handle's info instead of calling a module.
        /// </summary>
        public bool HasLink(LocalPath filePath)
        {
            foreach (var handle in this.GetHandlesOf((string)filePath))
            {
                if (handle.Info.HasLink) return true;
            }
            return false;
        }

        public NodeId GetLink(LocalPath filePath)
        {
            foreach (var module in this.GetModulesOf((string)filePath))
            {
                NodeId link = module.GetLink(filePath);
                if (link != null) return link;
            }
            return null;
        }

        public CmdInfoPick GetCommand(LocalPath filePath)
        {
            foreach (var module in this.GetModulesOf((string)filePath))
            {
                CmdInfoPick cmd = module.GetCommand(filePath);
                if (cmd != null) return cmd;
            }
            return null;
        }

        private IEnumerable<ModuleManagerBase<IFileExtension, FileExtensionInfo>.IModuleHandle> GetHandlesOf(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // Passes only the file name, not the directory, to the base lookup. For example,
            // C:\a\b.o2cmd is looked up as b.o2cmd.
            return this.GetModules(Path.GetFileName(filePath));
        }

        /// <summary>
        /// Lazy: a module is fetched only when the caller's loop reaches its handle, so the first
        /// non-null answer stops any further modules from being fetched.
        /// </summary>
        private IEnumerable<IFileExtension> GetModulesOf(string filePath)
        {
            foreach (var handle in this.GetHandlesOf(filePath))
            {
                yield return handle.GetModule(true);
            }
        }
    }
}
