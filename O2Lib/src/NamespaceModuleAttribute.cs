/*
 * Marks classes; RootNsLookup's module manager is given this attribute type.
 */
using System;

namespace O2Lib
{
	[AttributeUsage(AttributeTargets.Class)]
	public class NamespaceModuleAttribute : Attribute
	{
	}
}
