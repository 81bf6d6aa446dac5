/*
 * Provides BitmapLoaderBase's load step by downloading image bytes from a URI that the subclass
 * supplies and decoding the first frame. A static lock serialises GetImageUri, the download and
 * ReleaseImageUri across all instances and subclasses; decoding happens outside the lock.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using FrozenLib.Threading;
using O2Lib.Properties;

namespace O2Lib.Components
{
    public abstract class UriBitmapLoaderBase : BitmapLoaderBase
    {
        /// <summary>
        /// Static, so only one URI fetch runs at a time process-wide.
        /// </summary>
        private static readonly object lockKey = new object();

        protected abstract Uri GetImageUri(Size size);

        protected override BitmapSource LoadBitmap(Size size)
        {
            byte[] data;
            lock (lockKey)
            {
                var uri = GetImageUri(size);
                // A null URI means there is no image; ReleaseImageUri is not called in that case.
                if (uri == null)
                    return null;
                try
                {
                    using (var c = new WebClient())
                        data = c.DownloadData(uri);
                }
                finally
                {
                    // Runs even if the download throws. The exception still propagates, and
                    // BitmapLoaderBase turns it into a null result.
                    ReleaseImageUri(uri);
                }
            }
            using (var s = new MemoryStream(data))
            {
                // OnLoad makes the decoder read all pixel data before the MemoryStream is
                // disposed.
                var dec = BitmapDecoder.Create(s, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                if (dec.Frames.Count == 0)
                    return null;
                return dec.Frames[0];
            }
        }

        /// <summary>
        /// Optional hook that is called after each fetch attempt; the base does nothing.
        /// </summary>
        protected virtual void ReleaseImageUri(Uri uri)
        {
        }
    }
}
