/*
 * Runs a finder against a target node and keyword on a background thread and gathers the results
 * into a notifying list, holding the number near QueryCount. Assigning Target, Keyword or
 * TemporaryFinder, or Finder while no temporary finder is set, calls ReFind(true). That aborts the
 * task, clears the results and queues BeginFind on the main thread. BeginFind starts a WorkFlow
 * whose Work step streams CurrentFinder.Find results, skipping ids already listed or under removed
 * nodes, and UpdateTask pauses it once enough results exist. FinderClientUpdate objects let
 * callers remove nodes in place and optionally suspend searching; DescendantChanged on the target
 * refinds without clearing unless suspended.
 */
namespace O2Lib.Components
{
    using FrozenLib;
    using FrozenLib.Threading;
    using FrozenLib.Threading.WorkFlowTasks;
    using System;
    using System.Collections.Generic;
    using FrozenLib.Collections;

    public partial class FinderClient
    {
        private readonly IMainThread main;
        private readonly IBGThreads bg;

        public FinderClient(IMainThread main)
        {
            if (main == null) throw new ArgumentNullException("main");

            this.main = main;
            bg = new BGThreads(main);
            results.ItemsInserted += results_ItemsInserted;
            results.ItemsRemove += results_ItemsRemove;
        }

        /// <summary>
        /// target never holds null: it starts as EmptyNode and the setter rejects null, so swapping
        /// the DescendantChanged handler needs no null check.
        /// </summary>
        private INode target = EmptyNode.GetInstance();
        private IFinder temporaryFinder;
        private IFinder finder = EmptyFinder.GetInstance();
        private string keyword = string.Empty;
        private readonly NotifyList<FinderResult> results = new NotifyList<FinderResult>();
        /// <summary>
        /// Holds the id of every item in results, kept in step by the ItemsInserted and ItemsRemove
        /// handlers; Work uses it to skip nodes already listed.
        /// </summary>
        private readonly HashSet<NodeId> resultsTable = new HashSet<NodeId>();
        /// <summary>
        /// Passed to Find and GetNodeById; stays DateTime.MinValue until a Reload sets it to the
        /// current UTC time.
        /// </summary>
        private DateTime time = DateTime.MinValue;
        private int queryCount;

        private bool running;
        /// <summary>
        /// Set while a BeginFind waits in the main queue, so repeated ReFind calls queue it only
        /// once.
        /// </summary>
        private bool findQueued;
        private IWorkFlowTask task;
        private AsyncSourceForeachTask<FinderResult> source;
        private readonly List<FinderClientUpdate> updates = new List<FinderClientUpdate>();
        private readonly List<NodeId> removes = new List<NodeId>();
        /// <summary>
        /// Counts open updates that suspend searching; while it is above zero, DescendantChanged
        /// does not refind.
        /// </summary>
        private int suspend;

        /// <summary>
        /// EndFind must come last. The setters above call ReFind, which sets Running and queues
        /// BeginFind. EndFind then stops any task and clears Running, so the queued BeginFind
        /// starts nothing.
        /// </summary>
        public void Dispose()
        {
            Finder = EmptyFinder.GetInstance();
            Target = EmptyNode.GetInstance();
            Keyword = string.Empty;
            EndFind();
        }

        #region Target

        public IFinder Finder
        {
            get { return finder; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");

                if (finder == value) return;

                finder = value;
                // While a temporary finder is set, CurrentFinder still returns it, so no refind is
                // needed now; the new finder takes effect once the temporary one is cleared.
                if (temporaryFinder != null) return;

                ReFind(true);
            }
        }

        public INode Target
        {
            get { return target; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");

                if (target == value) return;

                target.DescendantChanged -= target_DescendantChanged;
                target = value;
                // A new target drops the temporary finder, as a new keyword does.
                temporaryFinder = null;
                target.DescendantChanged += target_DescendantChanged;
                ReFind(true);
            }
        }

        public string Keyword
        {
            get { return keyword; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");

                if (value == keyword) return;

                keyword = value;
                temporaryFinder = null;
                ReFind(true);
            }
        }

        /// <summary>
        /// There is no equality check and null is allowed: assigning null falls back to Finder, and
        /// any assignment, even of the same finder, restarts the search.
        /// </summary>
        public IFinder TemporaryFinder
        {
            get { return temporaryFinder; }
            set
            {
                temporaryFinder = value;
                ReFind(true);
            }
        }

        public IFinder CurrentFinder
        {
            get { return temporaryFinder ?? finder; }
        }

        #endregion

        #region QueryCount

        /// <summary>
        /// Raising the count reactivates a paused task through UpdateTask; lowering it below the
        /// current result count pauses the task without trimming results.
        /// </summary>
        public int QueryCount
        {
            get { return queryCount; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");

                if (value == queryCount) return;

                queryCount = value;
                UpdateTask();
            }
        }

        #endregion

        #region Results

        public INotifyList<FinderResult> Results
        {
            get { return results; }
        }

        #endregion

        #region Running

        [NotifyProperty]
        public bool Running
        {
            get { return running; }
            private set
            {
                if (running == value) return;

                running = value;
                if (RunningChanged != null) RunningChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler RunningChanged;

        #endregion

        #region Updating

        [NotifyProperty]
        public bool Updating
        {
            // True while at least one FinderClientUpdate is registered. UpdatingChanged fires when
            // the count goes from zero to one, back to zero, or is cleared by ReFind.
            get { return updates.Count != 0; }
        }

        public event EventHandler UpdatingChanged;

        private void RaiseUpdatingChangedEvent()
        {
            if (UpdatingChanged != null) UpdatingChanged(this, EventArgs.Empty);
        } 

        #endregion

        #region メソッド

        /// <summary>
        /// Blocks until a result is inserted, QueryCount is reached or the task ends, and returns
        /// false only when limit runs out. BeginFind is called directly so a queued search starts
        /// at once; if nothing is running, task stays null and the method returns true straight
        /// away.
        /// </summary>
        public bool WaitForNextResult(TimeLimit limit)
        {
            bool added = false;
            RangeEventHandler handler = (sender, args) =>
            {
                if (args.Length != 0) added = true;
            };
            results.ItemsInserted += handler;
            try
            {
                BeginFind();
                while (task != null && results.Count < queryCount && !added)
                {
                    if (!bg.Owner.WaitForNext(limit)) return false;
                }
                return true;
            }
            finally
            {
                results.ItemsInserted -= handler;
            }
        }

        public void Reload()
        {
            time = DateTime.UtcNow;
            ReFind(true);
        }

        /// <summary>
        /// Fetches the target again by id at the new time and rebinds DescendantChanged when a
        /// different instance comes back; a null lookup keeps the old target. Unlike the Target
        /// setter, this keeps any temporary finder.
        /// </summary>
        public void Reload(NodeResolver resolver)
        {
            time = DateTime.UtcNow;
            var node = resolver.GetNodeById(target.Id, time);
            if (node != null && target != node)
            {
                target.DescendantChanged -= target_DescendantChanged;
                target = node;
                target.DescendantChanged += target_DescendantChanged;
            }
            ReFind(true);
        }

        // 部分的な Reload を提供する
        // ReFind する代わりに、内部を修正して無駄を減らす
        public IFinderClientUpdate BeginUpdate(bool runInUpdate)
        {
            // runInUpdate true keeps the search running during the update; false passes suspend
            // true, and the first suspending update stops the current find.
            return new FinderClientUpdate(this, !runInUpdate);
        }

        #endregion

        #region イベント
        public event EventHandler ReFinded;
        #endregion

        #region 検索

        private void EndFind()
        {
            if (task != null)
            {
                task.Abort();
                task = null;
            }
            Running = false;
        }

        /// <summary>
        /// With clear true, results, removed ids and every update are dropped, and each update is
        /// detached so later calls on it do nothing. With clear false, the list stays and Work
        /// appends only nodes whose ids are not yet in resultsTable. For example, with A and B
        /// listed, a refind finding A, B and C adds only C.
        /// </summary>
        private void ReFind(bool clear)
        {
            EndFind();

            if (clear)
            {
                if (updates.Count != 0)
                {
                    foreach (var item in updates)
                    {
                        item.Detach();
                    }
                    updates.Clear();
                    suspend = 0;
                    RaiseUpdatingChangedEvent();
                }

                removes.Clear();
                results.Clear();
                if (ReFinded != null) ReFinded(this, EventArgs.Empty);
            }

            if (!findQueued)
            {
                findQueued = true;
                main.QueueWork(BeginFind, WorkLevel.Normal);
            }
            // Running goes true before the task exists; BeginFind reads it to tell whether the
            // find was cancelled in the meantime.
            Running = true;            
        }

        private void BeginFind()
        {
            // The queued call is spent even when it starts nothing (EndFind ran after the queue,
            // or a find is already running), so the next ReFind queues a new one.
            findQueued = false;
            if (!running || task != null) return;
                        
            // The task is created active; UpdateTask later switches IsActivated off once
            // QueryCount results exist and back on when more are wanted.
            task = new WorkFlow(bg.Owner, Work());
            task.IsActivated = true;
        }

        private IEnumerable<IWorkFlowTask> Work()
        {
            // Work is an iterator, so CurrentFinder, target, time and keyword are read when the
            // workflow first enumerates it; later changes need another ReFind.
            source = WorkFlowBase.BGSource(bg, CurrentFinder.Find(target, time, keyword));
            source.OnInit(UpdateTask);
            source.ForEach(i =>
            {                
                // A result is dropped when its id is already listed, or when it or an ancestor was
                // removed through an update.
                if (resultsTable.Contains(i.Node.Id) || IsRemoved(i)) return;
                results.Add(i);
                UpdateTask();
            });
            // When the source ends, EndFind clears task and Running, which also ends the wait loop
            // in WaitForNextResult.
            source.OnEnd(EndFind);
            yield return source;
        }

        private void UpdateTask()
        {
            // For example, with QueryCount 50 and 30 results, the source caches 20 more and the
            // task stays active; at 50 results the count is 0 and the task is paused.
            int count = Math.Max(0, queryCount - results.Count);            
            if (source != null) source.CacheSize = count;
            if (task != null) task.IsActivated = count != 0;
        }

        /// <summary>
        /// True if the result's node or any ancestor reached through Parent has the id, so removing
        /// a node also removes results found beneath it.
        /// </summary>
        private static bool IsMatch(FinderResult result, NodeId id)
        {
            var current = result;
            while (current != null)
            {
                if (current.Node.Id == id) return true;
                current = current.Parent;
            }
            return false;
        }

        private bool IsRemoved(FinderResult result)
        {
            if (removes.Count != 0)
            {
                var current = result;
                while (current != null)
                {
                    if (removes.Contains(current.Node.Id)) return true;
                    current = current.Parent;
                } 
            }
            return false;
        }
        #endregion

        #region target_DescendantChanged
        private void target_DescendantChanged(object sender, EventArgs e)
        {
            // The check runs later on the main thread and compares sender with the target at that
            // time, so events from a replaced target or during a suspended update are ignored.
            main.QueueWorkAsync(() =>
            {
                if (sender == target && suspend == 0) ReFind(false);
            });
        }
        #endregion

        #region results_Items

        private void results_ItemsInserted(object sender, RangeEventArgs args)
        {
            for (int index = 0; index < args.Length; index++)
            {
                resultsTable.Add(results[args.Index + index].Node.Id);
            }
        }

        private void results_ItemsRemove(object sender, RangeEventArgs args)
        {
            // A range covering the whole list empties the table at once instead of removing ids
            // one by one.
            if (args.Index == 0 && args.Length == results.Count)
            {
                resultsTable.Clear();
                return;
            }
            // Ids are read from results at the given range, so this relies on the event firing
            // before the items leave the list.
            for (int index = 0; index < args.Length; index++)
            {
                resultsTable.Remove(results[args.Index + index].Node.Id);
            }
        }
        #endregion

    }

    public partial class FinderClient
    {
        /// <summary>
        /// Tracks one caller's edits between BeginUpdate and EndUpdate; after Detach or EndUpdate
        /// its client is null and every call does nothing.
        /// </summary>
        private class FinderClientUpdate : IFinderClientUpdate
        {
            private FinderClient client;
            private bool suspend;

            public FinderClientUpdate(FinderClient client, bool suspend)
            {
                this.client = client;
                this.suspend = suspend;

                client.updates.Add(this);
                if (client.updates.Count == 1) client.RaiseUpdatingChangedEvent();

                if (suspend)
                {
                    client.suspend++;
                    if (client.suspend == 1) client.EndFind();
                }
            }

            public void Detach()
            {
                if (client == null) return;
                client = null;
            }

            public void Remove(INode node)
            {
                if (client == null) return;

                // Removes results whose node or any ancestor is the given node, and records the id
                // so later results under it are skipped. If anything was removed, it wakes the
                // task to refill the list.
                int count = ListAlgorithm.RemovesAs(client.results, result => IsMatch(result, node.Id));
                client.removes.Add(node.Id);
                if (count != 0) client.UpdateTask(); 
            }

            public void EndUpdate(bool reload)
            {
                if (client == null) return;

                // Reload runs ReFind(true), which detaches every update including this one and
                // resets the suspend count, so nothing else is left to undo.
                if (reload)
                {
                    client.Reload();
                    return;
                }

                if (suspend)
                {
                    client.suspend--;
                    // The last suspending update to end restarts the find without clearing,
                    // keeping the current results.
                    if (client.suspend == 0) client.ReFind(false);
                }

                client.updates.Remove(this);
                if (client.updates.Count == 0) client.RaiseUpdatingChangedEvent();

                client = null;
            }
        }
    }
}
