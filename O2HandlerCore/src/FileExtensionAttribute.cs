/*
 * Marks file extension module classes and builds their info records: Create gets a record from
 * FromNameModuleInfo.New, copies HasLink onto it, and name patterns match regardless of case.
 */
using System;
using O2Lib;
using System.Text.RegularExpressions;
using FrozenLib;

namespace O2Handler
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FileExtensionAttribute : Attribute
    {
    }

    public class FileExtensionInfo : FromNameModuleInfo<FileExtensionInfo>
    {
        /// <summary>
        /// Read once from the module in Create and not refreshed afterwards.
        /// </summary>
        public bool HasLink;

        public static FileExtensionInfo Create(IFileExtension module)
        {
            var info = FromNameModuleInfo<FileExtensionInfo>.New(module);
            info.HasLink = module.HasLink;
            return info;
        }

        /// <summary>
        /// File name patterns match regardless of case, so ".O2CMD" also matches ".o2cmd".
        /// </summary>
        protected override RegexOptions GetRegexOptions()
        {
            return RegexOptions.IgnoreCase;
        }
    }
}
