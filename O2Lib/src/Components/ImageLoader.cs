/*
 * Serves one fixed, frozen ImageSource through IImageLoader: Query checks its arguments, then
 * calls the callback synchronously with that image, whatever size is asked.
 */
using System;
using System.Windows;
using System.Windows.Media;
using FrozenLib;
using FrozenLib.Threading;

namespace O2Lib.Components {
	public class ImageLoader : IImageLoader {
		private readonly ImageSource image;

		public ImageLoader(ImageSource image) {
			if (image == null) throw new ArgumentNullException("image");
			this.image = image;
			this.image.Freeze();
		}

		#region IImageLoader メンバ

		public ICancelable Query(Size size, QueryValueCallback<ImageSource> callback, WorkLevel level) {
			if (size.Width <= 0 || size.Height <= 0) throw new ArgumentOutOfRangeException("size");
			if (callback == null) throw new ArgumentNullException("callback");
			callback(image);
			// No work is queued, so null is returned instead of an ICancelable.
			return null;
		}

		#endregion
	}
}
