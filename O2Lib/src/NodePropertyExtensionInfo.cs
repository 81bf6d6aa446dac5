/*
 * Module info that records, when created, the property names a module reports, so
 * NodePropertyExtensions can filter modules by name.
 */
using O2Lib.Components;

namespace O2Lib
{
	public class NodePropertyExtensionInfo : FromIdModuleInfo<NodePropertyExtensionInfo>
	{
		public string[] PropertyNames;

		public static NodePropertyExtensionInfo Create(INodePropertyExtension module)
		{
			NodePropertyExtensionInfo result = New(module);
			result.PropertyNames = module.PropertyNames;
			return result;
		}
	}
}
