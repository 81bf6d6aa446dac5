/*
 * Declares the attribute that marks view module classes, and the info type that the factory builds
 * for each module through Create.
 */
using System;
using O2Lib;
using O2Lib.Components;

namespace O2Handler.Wpf
{
	[AttributeUsage(AttributeTargets.Class)]
	public class NodeIdViewModuleAttribute : Attribute
	{
	}
	
	public class NodeIdViewModuleInfo : FromIdModuleInfo<NodeIdViewModuleInfo>
	{
		public static NodeIdViewModuleInfo Create(INodeIdViewModule module)
		{
			return New(module);
		}
	}
}
