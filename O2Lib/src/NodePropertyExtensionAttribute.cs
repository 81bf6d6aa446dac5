/*
 * Marker attribute, taking no arguments, that NodePropertyExtensions passes to its base for module
 * lookup.
 */
using System;
using O2Lib.Components;

namespace O2Lib
{
	[AttributeUsage(AttributeTargets.Class)]
	public class NodePropertyExtensionAttribute : Attribute
	{
		public NodePropertyExtensionAttribute() { }
	}
}
