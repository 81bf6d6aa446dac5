/*
 * Registers the LocalFile namespace, whose root node is built with the application's resolver.
 */
using O2Lib;

namespace O2Handler.LocalFileSystem
{
	[NamespaceModule]
	public class LocalFileModule : INamespaceModule
	{
		#region INamespaceModule メンバ

		public string Namespace
		{
			get { return LocalFileRoot.Namespace; }
		}

		public INode GetNode(IApplication app)
		{
			return new LocalFileRoot(app.Resolver);
		}
		#endregion
	}
}
