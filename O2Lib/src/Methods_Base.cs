/*
 * Node operations that run once and report through Error, NodeModified and Finished events.
 * NodeMethod runs an action synchronously and turns its exceptions into Error. AsyncNodeMethod
 * moves a method flagged ShouldAsync onto background work and relays its events through the
 * background pool's owner. OneByOneNodeMethods chains several methods, starting each one only when
 * the previous one raises Finished. Its Create wraps every member with AsyncNodeMethod.Create, so
 * callers get one method whose Finished marks the end of the whole chain.
 */
using System;
using System.Collections.Generic;
using FrozenLib.Threading;
using FrozenLib;
using System.Reflection;

namespace O2Lib
{
    public class NodeMethod : INodeMethod
    {
        private readonly Action method;
        private readonly bool shouldAsync;
        private readonly NodeModifyModes modifiedModes;
        /// <summary>
        /// Set only when the modes include Remove; otherwise the constructor's target is ignored
        /// and no Remove notification is raised.
        /// </summary>
        private readonly INode removeNode;
        private bool invoked = false;

        private MessageEventHandler _Error;
        public event MessageEventHandler Error
        {
            add { this._Error += value; }
            remove { this._Error -= value; }
        }

        private NodeModifiedEventHandler _NodeModified;
        public event NodeModifiedEventHandler NodeModified
        {
            add { this._NodeModified += value; }
            remove { this._NodeModified -= value; }
        }

        private EventHandler _Finished;
        public event EventHandler Finished
        {
            add { this._Finished += value; }
            remove { this._Finished -= value; }
        }

        public NodeMethod(Action method, bool shouldAsync, NodeModifyModes modifiedModes,
            INode target)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            this.method = method;
            this.shouldAsync = shouldAsync;
            this.modifiedModes = modifiedModes;

            if ((modifiedModes & NodeModifyModes.Remove) != NodeModifyModes.None)
                this.removeNode = target;
        }

        public NodeMethod(Action method, bool shouldAsync)
            : this(method, shouldAsync, NodeModifyModes.None, null)
        {
        }

        public void Invoke()
        {
            // A method runs at most once; a second call throws InvalidOperationException.
            if (invoked)
                throw new InvalidOperationException();

            invoked = true;

            string error = null;
            try
            {
                this.method.Invoke();
            }
            catch (TargetInvocationException ex)
            {
                // When the action's failure arrives wrapped in a TargetInvocationException, the
                // inner exception's message is reported if there is one.
                error = (ex.InnerException ?? ex).Message;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            if (null != error)
            {
                if (this._Error != null)
                    this._Error(this, new MessageEventArgs(error));
            }
            else
            {
                if (this._NodeModified != null)
                {
                    // Remove is reported before Create, and the Create notification carries a null
                    // node.
                    if (this.removeNode != null)
                        this._NodeModified(this,
                            new NodeModifiedEventArgs(this.removeNode, NodeModifyModes.Remove));

                    if ((this.modifiedModes & NodeModifyModes.Create) != NodeModifyModes.None)
                        this._NodeModified(this,
                            new NodeModifiedEventArgs(null, NodeModifyModes.Create));
                }
            }

            // Finished is raised after both success and failure, which lets OneByOneNodeMethods
            // move on to the next method even when one fails.
            if (this._Finished != null)
                this._Finished(this, EventArgs.Empty);
        }

        public bool ShouldAsync
        {
            get { return this.shouldAsync; }
        }

        public NodeModifyModes ModifyModes
        {
            get { return this.modifiedModes; }
        }
    }

    /// <summary>
    /// Runs a wrapped method on a background queue and relays its events through the queue owner's
    /// async work, raising them with itself as sender.
    /// </summary>
    public class AsyncNodeMethod : INodeMethod
    {
        private readonly INodeMethod method;
        private readonly IBGThreads bg;
        private bool invoked = false;

        private MessageEventHandler _Error;
        public event MessageEventHandler Error
        {
            add { this._Error += value; }
            remove { this._Error -= value; }
        }

        private NodeModifiedEventHandler _NodeModified;
        public event NodeModifiedEventHandler NodeModified
        {
            add { this._NodeModified += value; }
            remove { this._NodeModified -= value; }
        }

        private EventHandler _Finished;
        public event EventHandler Finished
        {
            add { this._Finished += value; }
            remove { this._Finished -= value; }
        }

        /// <summary>
        /// Only methods flagged ShouldAsync get wrapped; others are returned as they are. Because
        /// the wrapper reports ShouldAsync as false, passing it through Create again returns it
        /// unchanged.
        /// </summary>
        public static INodeMethod Create(INodeMethod method, IBGThreads bg)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            if (bg == null)
                throw new ArgumentNullException("bg");

            if (method.ShouldAsync)
                return new AsyncNodeMethod(method, bg);

            return method;
        }

        private AsyncNodeMethod(INodeMethod method, IBGThreads bg)
        {
            this.method = method;
            this.bg = bg;
        }

        public void Invoke()
        {
            if (invoked)
                throw new InvalidOperationException();

            invoked = true;
            // Handlers are attached inside the queued work, before the inner Invoke, so every
            // event of the inner method is caught and re-queued.
            bg.QueueWork(() =>
            {
                method.Error += this.method_Error;
                method.NodeModified += this.method_NodeModified;
                method.Finished += this.method_Finished;

                try
                {
                    method.Invoke();
                }
                catch (Exception ex)
                {
                    // An exception escaping the inner Invoke, such as the one for a repeated call,
                    // is reported through Error.
                    this.method_Error(this, new MessageEventArgs(ex.Message));
                }
            }, null);
        }

        /// <summary>
        /// Each handler re-queues the event on bg.Owner, which must be an IAsyncThread or the cast
        /// throws InvalidCastException; the original args object is passed on with this wrapper as
        /// sender.
        /// </summary>
        private void method_Error(object sender, MessageEventArgs args)
        {
            ((IAsyncThread)this.bg.Owner).QueueWorkAsync(() =>
            {
                if (this._Error != null)
                    this._Error(this, args);
            });
        }


        private void method_NodeModified(object sender, NodeModifiedEventArgs e)
        {
            ((IAsyncThread)this.bg.Owner).QueueWorkAsync(() =>
            {
                if (this._NodeModified != null)
                    this._NodeModified(this, e);
            });
        }


        private void method_Finished(object sender, EventArgs e)
        {
            ((IAsyncThread)this.bg.Owner).QueueWorkAsync(() =>
            {
                if (this._Finished != null)
                    this._Finished(this, e);
            });
        }

        /// <summary>
        /// Returns false because the work already runs off the caller; this keeps
        /// AsyncNodeMethod.Create from wrapping it again.
        /// </summary>
        public bool ShouldAsync
        {
            get { return false; }
        }

        public NodeModifyModes ModifyModes
        {
            get { return this.method.ModifyModes; }
        }
    }

    public class OneByOneNodeMethods : INodeMethod
    {
        private readonly INodeMethod[] methods;
        private readonly NodeModifyModes modifyModes;
        /// <summary>
        /// Index of the next method to start. After InvokeNext, it is one past the running method,
        /// so methods[next - 1] is the one running.
        /// </summary>
        private int next = 0;

        #region INodeMethod

        private MessageEventHandler _Error;
        public event MessageEventHandler Error
        {
            add { this._Error += value; }
            remove { this._Error -= value; }
        }

        private NodeModifiedEventHandler _NodeModified;
        public event NodeModifiedEventHandler NodeModified
        {
            add { this._NodeModified += value; }
            remove { this._NodeModified -= value; }
        }

        private EventHandler _Finished;
        public event EventHandler Finished
        {
            add { this._Finished += value; }
            remove { this._Finished -= value; }
        }

        #endregion

        /// <summary>
        /// Rejects null or empty arrays. Each element is replaced in the caller's array by its
        /// AsyncNodeMethod.Create result, and a single element is returned directly without a
        /// sequencing wrapper.
        /// </summary>
        public static INodeMethod Create(INodeMethod[] methods,
            FrozenLib.Threading.IBGThreads bg)
        {
            if (methods == null)
                throw new ArgumentNullException("methods");
            if (bg == null)
                throw new ArgumentNullException("bg");
            if (methods.Length == 0)
                throw new ArgumentException();

            for (int i = 0; i < methods.Length; i++)
                methods[i] = AsyncNodeMethod.Create(methods[i], bg);

            if (methods.Length == 1)
                return methods[0];

            return new OneByOneNodeMethods(methods);
        }

        /// <summary>
        /// ModifyModes is the union of all members' modes; for example, one Remove method and one
        /// Create method give Remove | Create.
        /// </summary>
        private OneByOneNodeMethods(INodeMethod[] methods)
        {
            this.methods = methods;
            this.modifyModes = NodeModifyModes.None;
            foreach (var m in methods)
                this.modifyModes |= m.ModifyModes;
        }

        public void Invoke()
        {
            // next is nonzero once the chain has started, so a second Invoke throws.
            if (this.next != 0)
                throw new InvalidOperationException("既にメソッドが実行されています。");

            this.InvokeNext();
        }

        public bool ShouldAsync
        {
            get { return false; }
        }

        public NodeModifyModes ModifyModes
        {
            get { return this.modifyModes; }
        }

        private void OneByOneNodeMethods_Error(object sender, MessageEventArgs args)
        {
            if (this._Error != null)
                this._Error(this, args);
        }

        private void OneByOneNodeMethods_NodeModified(object sender, NodeModifiedEventArgs e)
        {
            if (this._NodeModified != null)
                this._NodeModified(this, e);
        }

        /// <summary>
        /// Detaches from the method that just finished so it cannot drive the chain again, then
        /// starts the next one.
        /// </summary>
        private void OneByOneNodeMethods_Finished(object sender, EventArgs e)
        {
            methods[this.next - 1].Error -= OneByOneNodeMethods_Error;
            methods[this.next - 1].NodeModified -= OneByOneNodeMethods_NodeModified;
            methods[this.next - 1].Finished -= OneByOneNodeMethods_Finished;
            this.InvokeNext();
        }

        private void InvokeNext()
        {
            // After the last method finishes, Finished is raised once for the whole chain.
            if (this.next == this.methods.Length)
            {
                if (this._Finished != null)
                    this._Finished(this, EventArgs.Empty);
            }
            else
            {
                this.methods[this.next].Error += OneByOneNodeMethods_Error;
                this.methods[this.next].NodeModified += OneByOneNodeMethods_NodeModified;
                this.methods[this.next].Finished += OneByOneNodeMethods_Finished;

                // next is advanced before Invoke because a synchronous method raises Finished
                // inside Invoke, and the handler reads methods[next - 1] and calls InvokeNext
                // again; consecutive synchronous methods therefore chain through nested calls.
                this.next++;
                this.methods[this.next - 1].Invoke();
            }
        }
    }
}
