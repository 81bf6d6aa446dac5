/*
 * Marks exporter classes and records what each one exports, so a selection can be checked against
 * it before the exporter is used. IsSupport applies a namespace filter first and then a property
 * check, and null in either list means no restriction.
 */
using System;
using System.Linq;
using FrozenLib;
using O2Lib;

namespace O2Handler
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DataObjectExporterAttribute : Attribute
	{
	}
	public class DataObjectExporterInfo : ValueClass<DataObjectExporterInfo>
	{
		public Guid Id;
		public string[] Namespaces;
		public string[] Properties;
		public static DataObjectExporterInfo Create(IDataObjectExporter obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			return new DataObjectExporterInfo()
			{
				Id = obj.Id,
				Namespaces = obj.Namespaces,
				Properties = obj.Properties,
			};
		}
		public bool IsSupport(NodeResolver resolver, INode[] nodes)
		{
			// Enumerable.All returns true for an empty array, and one unsupported node rejects the
			// whole set.
			return nodes.All<INode>(delegate(INode i)
			{
				return this.IsSupport(resolver, i);
			});
		}
		public bool IsSupport(NodeResolver resolver, INode node)
		{
            // A node passes when its namespace is listed, or when no list is given.
            if (this.Namespaces != null && !this.Namespaces.Contains<string>(node.Id.Namespace))
			{
				return false;
			}
			if (Properties == null)
			{
				return true;
			}
			object _;
            foreach (var property in this.Properties)
            {
				// The node passes if any one of the listed properties resolves, whatever the value
				// it resolves to.
				if (NodeProperties.GetDef(property).TryResolve(resolver, node, out _))
                {
					return true;
                }
            }
			return false;
		}
	}
}
