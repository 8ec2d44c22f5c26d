// Stand-in for WPFMediaKit.Threading.WorkDispatcher: runs queued delegates in order on its own thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace WPFMediaKit.Threading
{
    public class WorkDispatcher
    {
        readonly BlockingCollection<Delegate> _queue = new BlockingCollection<Delegate>();

        public Thread DispatcherThread { get; private set; }

        public bool ShuttingDown { get; private set; }

        public bool Shutdown { get; private set; }

        public void BeginInvoke(Delegate method)
        {
            lock (_queue)
                if (!_queue.IsAddingCompleted) _queue.Add(method);
        }

        // Delegates queued before the thread starts run once it does.
        internal void Start(ApartmentState apartmentState)
        {
            lock (_queue)
            {
                if (DispatcherThread != null || _queue.IsAddingCompleted) return;
                DispatcherThread = new Thread(Run) { IsBackground = true, Name = "WorkDispatcher" };
                DispatcherThread.SetApartmentState(apartmentState);
                DispatcherThread.Start();
            }
        }

        void Run()
        {
            foreach (var method in _queue.GetConsumingEnumerable()) method.DynamicInvoke(null);
            Shutdown = true;
            ShuttingDown = false;
        }

        // The delegates already queued still run, then the thread ends.
        public void BeginInvokeShutdown()
        {
            lock (_queue)
            {
                if (_queue.IsAddingCompleted) return;
                ShuttingDown = DispatcherThread != null;
                Shutdown = DispatcherThread == null;
                _queue.CompleteAdding();
            }
        }
    }
}
