/*
 * Declares an exporter that writes nodes into a WPF IDataObject and lists namespace and property
 * names.
 */
using System;
using System.Windows;
using O2Lib;

namespace O2Handler
{
	public interface IDataObjectExporter
	{
		Guid Id { get; }
		string[] Namespaces { get; }
		string[] Properties { get; }
		void Export(NodeResolver resolver, INode[] nodes, IDataObject dataObject);
	}
}
