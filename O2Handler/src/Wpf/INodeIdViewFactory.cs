/*
 * Creates an INodeIdView for a given NodeId and exposes the NodeResolver the factory holds.
 */
using System.Windows;
using FrozenLib.Wpf;
using O2Lib;

namespace O2Handler.Wpf
{
	public interface INodeIdViewFactory
	{
		NodeResolver Resolver { get; }

		/// <summary>
		/// NodeIdに対応するInfoViewを作成します。
		/// </summary>
		INodeIdView Create(NodeId id);
	}
}
