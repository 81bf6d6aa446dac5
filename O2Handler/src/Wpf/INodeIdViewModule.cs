/*
 * A module, extending IFromIdModule, that builds an INodeIdView from a factory and NodeId.
 */
using System.Windows;
using FrozenLib.Wpf;
using O2Lib;

namespace O2Handler.Wpf
{
	public interface INodeIdViewModule : IFromIdModule
	{
		INodeIdView Create(INodeIdViewFactory factory, NodeId id);
	}
}
