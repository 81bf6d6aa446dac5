/*
 * Lists the kinds of local file node, with Unknown as the zero default.
 */
namespace O2Handler.LocalFileSystem
{
	public enum LocalFileNodeKinds
	{
		Unknown = 0,
		File    = 1,
		Folder  = 2,
	}
}
