/*
 * Wraps one decoded WPF bitmap for the loader base class. Byte arrays, URIs and streams each
 * become a BitmapDecoder with OnLoad caching. Only the first frame is kept; it is frozen and
 * returned for every requested size.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using FrozenLib;
using FrozenLib.Threading;

namespace O2Lib.Components {
	public class BitmapLoader : BitmapLoaderBase {

		private readonly BitmapSource bitmap;
		
		#region Create

		public static BitmapLoader Create(byte[] buffer) {
			if (buffer == null) throw new ArgumentNullException("buffer");
			// OnLoad caching reads the whole image into memory while the decoder loads it, so
			// disposing the MemoryStream when Create returns does not lose the pixels.
			using (var s = new MemoryStream(buffer)) {
				return Create(s);
			}
		}

		public static BitmapLoader Create(Uri uri) {
			if (uri == null) throw new ArgumentNullException("uri");
				var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
				return Create(decoder);
		}

		public static BitmapLoader Create(Stream stream) {
			if (stream == null) throw new ArgumentNullException("stream");
			var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
			return Create(decoder);
		}

		public static BitmapLoader Create(BitmapDecoder decoder) {
			if (decoder == null) throw new ArgumentNullException("decoder");

			// A decoder with no frames yields null rather than an exception, so callers of every
			// Create overload must check the result.
			if (decoder.Frames.Count == 0) return null;
			return new BitmapLoader(decoder.Frames[0]);
		}

		public BitmapLoader(BitmapSource bitmap) {
			if (bitmap == null) throw new ArgumentNullException("bitmap");
			this.bitmap = bitmap;
			this.bitmap.Freeze();
		}

		#endregion

		protected override BitmapSource LoadBitmap(Size size) {
			return bitmap;
		}
	}
}
