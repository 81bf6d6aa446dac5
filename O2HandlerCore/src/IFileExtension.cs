using O2Lib;
using FrozenLib.IO;

namespace O2Handler
{
	/// <summary>
	/// Handler chosen for a local file by its name pattern.
	/// </summary>
	public interface IFileExtension : IFromNameModule
	{
		/// <summary>
		/// リンクを返すかを取得します。
		/// </summary>
		bool HasLink { get; }

		/// <summary>
		/// 与えられたファイルが示すリンクを返します。
		/// </summary>
		NodeId GetLink(LocalPath filePath);

		/// <summary>
		/// 与えられたファイルが表すコマンドを返します。
		/// </summary>
		CmdInfoPick GetCommand(LocalPath filePath);
	}
}
