using System.IO;
using FrozenLib.Eval;

namespace O2Lib.Components {
	/// <summary>
	/// パス操作に関する関数の集まり。
	/// <see cref="Path"/> クラスのメソッドをラップ。
	/// </summary>
	[FunctionModule]
	internal class PathFunctions : FunctionModuleHelper {
		/// <summary>
		/// このモジュールのID。
		/// </summary>
		public override System.Guid Id {
			get {
				// This fixed identity must stay the same, since changing it makes the module a
				// different one.
				return new System.Guid("231a841c-5097-449a-b1ef-863fbca06a4e");
			}
		}

		/// <summary>
		/// 自動的に追加される接頭辞。
		/// </summary>
		protected override string Prefix {
			// Functions are exposed with this prefix, for example Path.GetFileName.
			get { return "Path."; }
		}

		/// <summary>
		/// <see cref="Path.GetFileName"/> のシミュレーター。
		/// </summary>
		[Function]
		public string GetFileName(string input) {
			return Path.GetFileName(input);
		}

		/// <summary>
		/// <see cref="Path.GetFileNameWithoutExtension"/> のシミュレーター。
		/// </summary>
		[Function]
		public string GetFileNameWithoutExtension(string input) {
			return Path.GetFileNameWithoutExtension(input);
		}

		/// <summary>
		/// <see cref="Path.GetExtension"/> のシミュレーター。
		/// </summary>
		[Function]
		public string GetExtension(string input) {
			return Path.GetExtension(input);
		}

		/// <summary>
		/// <see cref="Path.GetDirectoryName"/> のシミュレーター。
		/// </summary>
		[Function]
		public string GetDirectoryName(string input) {
			// This returns null for a root path or a null input, and the null goes back to the
			// expression unchanged.
			return Path.GetDirectoryName(input);
		}
	}
}
