/*
 * Turns a local or UNC path string into a LocalFileRoot node id. It returns null when the text is
 * not a parsable path, when the path does not exist, or when any step throws.
 */
using System;
using O2Lib;
using FrozenLib.IO;
using System.Text.RegularExpressions;

namespace O2Handler.LocalFileSystem
{
    [FullNameParser]
    public class LocalFileNameParser
        : IFullNameParser, IFromNameModule
    {
        public Guid Id { get { return new Guid("b4c29a16-c102-4113-ae6c-9972f721a83e"); } }
        public Regex Name
        {
            get
            {
                // Matches names that start with two backslashes or with a drive letter, colon and
                // backslash, such as \\server or C:\.
                return new Regex(@"^(\\\\|[a-zA-Z]:\\)", RegexOptions.Compiled);
            }
        }
        public double Priority
        {
            get
            {
                return 0;
            }
        }


        public NodeId ParseFullName(string fullName)
        {
            try
            {
                var filePath = LocalPath.TryParse(fullName);
                if (filePath == null) return null;
                if (!filePath.IsExists) return null;
                return LocalFileRoot.FromFilePath(filePath);
            }
            catch
            {
                return null;
            }
        }
    }
}
