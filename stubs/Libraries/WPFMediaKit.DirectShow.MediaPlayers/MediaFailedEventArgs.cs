// Stand-in for WPFMediaKit.DirectShow.MediaPlayers.MediaFailedEventArgs: why opening or playing media failed.
using System;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public Exception Exception { get; protected set; }

        public string Message { get; protected set; }
    }
}
