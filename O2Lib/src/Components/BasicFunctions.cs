using System.Text;
using System.Web;
using FrozenLib.Eval;

namespace O2Lib.Components {
	/// <summary>
	/// 基本的な関数の集まり。
	/// </summary>
	[FunctionModule]
	public class BasicFunctions : FunctionModuleHelper {
		/// <summary>
		/// このモジュールのID。
		/// </summary>
		public override System.Guid Id {
			get {
				// This fixed identity must stay the same, since changing it makes the module a
				// different one.
				return new System.Guid("85e6607f-ce67-4842-8848-a627022d5637");
			}
		}

		/// <summary>
		/// <see cref="HttpUtility.UrlEncode(string)"/> のシミュレータ。
		/// </summary>
		[Function]
		public string UrlEncode(string input) {
			return HttpUtility.UrlEncode(input);
		}

		/// <summary>
		/// <see cref="HttpUtility.UrlEncode(string, Encoding)"/> のシミュレータ。
		/// </summary>
		[Function]
		public string UrlEncode(string input, Encoding encoding) {
			// The encoding reaches this method through the converter below when an expression
			// gives one by name.
			return HttpUtility.UrlEncode(input, encoding);
		}

		/// <summary>
		/// コンテンツをEncodingに変換する。
		/// </summary>
		[Converter]
		protected Encoding ToEncoding(object encoding) {
			// Any value is turned into an encoding by the text of its name; an unknown name throws
			// from GetEncoding.
			return Encoding.GetEncoding(encoding.ToString());
		}
	}
}
