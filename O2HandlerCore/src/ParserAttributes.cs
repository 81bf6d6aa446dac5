/*
 * Marker attributes for classes, one per parser kind. ContentParsers hands each to a ModuleManager
 * to discover XML, text and binary parser modules.
 */
using System;

namespace O2Handler
{
	[AttributeUsage(AttributeTargets.Class)]
	public class XmlContentParserAttribute : Attribute
	{
		public XmlContentParserAttribute() : base() { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TextContentParserAttribute : Attribute
	{
		public TextContentParserAttribute() : base() { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BinaryContentParserAttribute : Attribute
	{
		public BinaryContentParserAttribute() : base() { }
	}
}
