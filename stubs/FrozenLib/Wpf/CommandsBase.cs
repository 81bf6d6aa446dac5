// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System.Windows.Input;

namespace FrozenLib.Wpf
{
	/// <summary>
	/// Base of a class that declares a set of routed commands as static fields; T, the derived
	/// class, is the commands' owner type.
	/// </summary>
	public abstract class CommandsBase<T>
		where T : CommandsBase<T>
	{
		/// <summary>
		/// Creates a command with the given menu text (an underscore marks the access key) and
		/// name.
		/// </summary>
		protected static RoutedUICommand Create(string text, string name)
		{
			return new RoutedUICommand(text, name, typeof(T));
		}
	}
}
