/*
 * Declares the contract for requesting an ImageSource at a given size: the value goes to a
 * callback as NullT, and an ICancelable comes back.
 */
using System.Windows.Media;
using System.Windows;
using FrozenLib;
using FrozenLib.Threading;

namespace O2Lib {
	/// <summary>
	/// ImageSource を提供します。
	/// </summary>
	public interface IImageLoader {
		ICancelable Query(Size size, QueryValueCallback<ImageSource> callback, WorkLevel level);
	}
	public delegate void QueryValueCallback<T>(NullT<T> value);
}
