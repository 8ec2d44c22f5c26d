using System;
using System.Threading;

namespace PrideTo.IPRecord.Main.Helpers
{
    /// <summary>
    /// A named event other processes can set; each time it is set the callback runs on a pool
    /// thread, until Dispose.
    /// </summary>
    public class CrossProcessEvent : IDisposable
    {
        private readonly EventWaitHandle _event;
        private readonly RegisteredWaitHandle _wait;

        public CrossProcessEvent(string name, WaitOrTimerCallback callback)
        {
            _event = new EventWaitHandle(false, EventResetMode.AutoReset, name);
            _wait = ThreadPool.RegisterWaitForSingleObject(_event, callback, null, Timeout.Infinite, false);
        }

        public void Dispose()
        {
            _wait.Unregister(null);
            _event.Close();
        }
    }
}
