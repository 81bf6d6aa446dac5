/*
 * Runs a UI factory delegate as work queued on a main-thread owner and reports the result through
 * a callback. The caller gets a Cancelable that can stop creation if it has not run yet.
 * Exceptions from create are swallowed, and a null value is reported in their place.
 */
using FrozenLib;
using FrozenLib.Threading;
using System;

namespace O2Handler.Components
{
    public abstract class UILoaderBase<TValue>
    {
        protected ICancelable Query(IMainThread owner, O2Lib.QueryValueCallback<TValue> callback, WorkLevel level, Action preprocess, Func<TValue> create)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            if (callback == null)
                throw new ArgumentNullException("callback");
            if (create == null)
                throw new ArgumentNullException("create");

            try
            {
                if (preprocess != null) preprocess();
                var cancel = new Cancelable();

                owner.QueueWork(delegate
                {
                    // Stays null if the query was canceled before the work ran or if create
                    // throws. The callback still runs with null in either case.
                    NullT<TValue> value = NullT.Null;
                    try
                    {
                        if (!cancel.IsCanceled)
                            value = create();
                    }
                    catch { } // ignore exceptions

                    callback(value);
                });
                return cancel;
            }
            catch
            {
                // If preprocess or the queueing throws, a null result is queued to the callback
                // instead, and the caller gets null rather than a handle.
                owner.QueueWork(() => callback(NullT.Null));
                return null;
            }
        }
    }
}
