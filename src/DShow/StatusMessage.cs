/*
 * Pairs a status state with an optional message whose trailing carriage returns and line feeds are
 * stripped, and reports an error only when the state is Error.
 */
using DirectShowLib;
using System;

namespace PrideTo.IPRecord.Main.DShow
{
    public class StatusMessage
    {
        public StatusMessage(StatusMessageState status)
        {
            this.Status = status;
        }

        public StatusMessage(StatusMessageState status, string message)
        {
            this.Status = status;
            // A null message skips trimming and stays null.
            if(message != null)
                message = message.TrimEnd(new[] { '\r', '\n' });
            this.Message = message;
        }

        public StatusMessageState Status {get; protected set;}

        public string Message {get; protected set;}

        public bool IsError
        {
            get {
                return (this.Status == StatusMessageState.Error);
            }
        }
    }
}
