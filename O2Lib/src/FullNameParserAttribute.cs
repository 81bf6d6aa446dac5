/*
 * Declares an attribute, with no data, that may mark only classes.
 */
using System;
using FrozenLib;
using FrozenLib.Framework.ExtensionModule;

namespace O2Lib{
	[AttributeUsage(AttributeTargets.Class)]
	public class FullNameParserAttribute : Attribute{}
}
