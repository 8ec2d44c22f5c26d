// Stand-in for WPFMediaKit.Threading.WorkDispatcherObject: an object owned by the thread of its WorkDispatcher.
using System;
using System.Threading;

namespace WPFMediaKit.Threading
{
    public abstract class WorkDispatcherObject
    {
        public WorkDispatcher Dispatcher { get; } = new WorkDispatcher();

        public void EnsureThread(ApartmentState apartmentState)
        {
            Dispatcher.Start(apartmentState);
        }

        public bool CheckAccess() => Thread.CurrentThread == Dispatcher.DispatcherThread;

        public void VerifyAccess()
        {
            if (!CheckAccess()) throw new InvalidOperationException("The calling thread cannot access this object because a different thread owns it.");
        }
    }
}
