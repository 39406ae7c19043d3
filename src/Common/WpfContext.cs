/*
 * Wraps a WPF Dispatcher so callers can test whether they run on its thread, and can run actions
 * there either synchronously or queued. The default constructor captures the dispatcher of the
 * creating thread, so the instance must be created on the UI thread to marshal onto it.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Ixdalin.Ace.ManagedDialogs.Common
{
    public sealed class WpfContext
    {
        private readonly Dispatcher _dispatcher;

        public WpfContext() : this(Dispatcher.CurrentDispatcher)
        {
        }

        public WpfContext(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            _dispatcher = dispatcher;
        }

        public bool HasAccess()
        {
            return _dispatcher.Thread == Thread.CurrentThread;
        }

        public void Invoke(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Blocks the caller until the action has run on the dispatcher thread.
            _dispatcher.Invoke(action);
        }

        public void BeginInvoke(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Queues the action and returns without waiting for it.
            _dispatcher.BeginInvoke(action);
        }
    }
}
