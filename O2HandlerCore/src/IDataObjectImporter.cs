/*
 * Declares an importer that turns a WPF IDataObject, in its listed formats, into an
 * ImportedCmdInfoSet.
 */
using System;
using System.Windows;
using O2Lib;

namespace O2Handler
{
	public interface IDataObjectImporter
	{
		Guid Id { get; }
		Guid[] LowLevelIds { get; }
		Guid[] HighLevelIds { get; }
		string[] Formats { get; }
		ImportedCmdInfoSet Import(NodeResolver resolver, IDataObject source);
	}
}
