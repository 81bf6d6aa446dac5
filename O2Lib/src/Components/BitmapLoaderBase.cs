/*
 * Loads a bitmap on a load thread, then finishes it on the thread pool and hands it to the
 * caller's callback. Query queues LoadBitmap on GetLoadThread(). Any exception becomes a null
 * result, and a non-null bitmap is frozen and decoded into a CachedBitmap. A second work item on
 * ThreadPoolInvoker then shrinks the bitmap to fit the requested size and invokes the callback
 * exactly once. The returned Cancelable is checked before loading and again before scaling. A
 * cancelled query still gets a callback, with NullT.Null.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FrozenLib;
using FrozenLib.Threading;

namespace O2Lib.Components
{
    public abstract class BitmapLoaderBase : IImageLoader
    {
        /// <summary>
        /// Subclasses return the image at whatever size they have, or null; Query passes a null
        /// through unscaled.
        /// </summary>
        protected abstract BitmapSource LoadBitmap(Size size);

        public ICancelable Query(Size size, QueryValueCallback<ImageSource> callback, WorkLevel level)
        {
            // A zero or negative dimension would make Scale divide toward a zero or negative
            // factor, so it is rejected up front.
            if (size.Width <= 0 || size.Height <= 0)
                throw new ArgumentOutOfRangeException("size");
            if (callback == null)
                throw new ArgumentNullException("callback");
            var cancel = new Cancelable();
            GetLoadThread().QueueWorkAsync(() =>
                {
                    NullT<BitmapSource> bitmap;
                    if (cancel.IsCanceled)
                        bitmap = NullT.Null;
                    else
                        try
                        {
                            var b = LoadBitmap(size);
                            if (b != null)
                            {
                                // A bitmap must be frozen before it is wrapped and handed to the
                                // thread-pool stage, because an unfrozen WPF object may only be
                                // used on the thread that created it.
                                b.Freeze();
                                b = new CachedBitmap(b, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                                b.Freeze();
                            }
                            bitmap = b;
                        }
                        catch
                        {
                            bitmap = NullT.Null;
                        }
                    // Scaling runs as a separate work item at the same level, so the load thread
                    // is freed as soon as the raw bitmap exists.
                    ThreadPoolInvoker.GetInstance().QueueWorkAsync(() =>
                        {
                            // Empty or null results skip scaling and reach the callback as they
                            // are.
                            if (bitmap.HasValue && bitmap.Value != null)
                                bitmap = Scale(bitmap.Value, size, cancel);
                            callback.Invoke(NullT<ImageSource>.From(bitmap));
                        }, level);
                }, level);
            return cancel;
        }

        /// <summary>
        /// Shrinks only and never enlarges: the factor is min(1, width ratio, height ratio). For
        /// example, a 200x100 bitmap asked to fit 50x50 gives min(1, 0.25, 0.5) = 0.25 and comes
        /// out 50x25. A 40x30 bitmap keeps a factor of 1.
        /// </summary>
        private NullT<BitmapSource> Scale(BitmapSource bitmap, Size size, Cancelable cancel)
        {
            var scale = 1.0;
            scale = Math.Min(scale, size.Width / bitmap.Width);
            scale = Math.Min(scale, size.Height / bitmap.Height);
            if (scale != 1.0)
            {
                // Cancellation is only checked when a transform is needed; an unscaled bitmap is
                // still returned after a cancel.
                if (cancel.IsCanceled)
                    return NullT.Null;
                bitmap = new TransformedBitmap(bitmap, new ScaleTransform(scale, scale));
                bitmap.Freeze();
            }
            // Even an unscaled bitmap is re-wrapped, so the result is always a frozen
            // CachedBitmap.
            bitmap = new CachedBitmap(bitmap, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Subclasses override this to choose where LoadBitmap runs; the base uses
        /// CurrentThreadInvoker.Default.
        /// </summary>
        protected virtual IAsyncThread GetLoadThread()
        {
            return CurrentThreadInvoker.Default;
        }
    }
}
