// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.

namespace FrozenLib.IO
{
	/// <summary>
	/// Base of a program's settings class: where the settings file lives, and a deep copy for
	/// editing them apart from the ones in use.
	/// </summary>
	public abstract class AppConfigBase<T> : DeepCloneable<T> where T : AppConfigBase<T>
	{
		/// <summary>config.xml in the user's directory.</summary>
		public static LocalPath ConfigFilePath
		{
			get { return LocalPath.UserDirectory["config.xml"]; }
		}
	}
}
