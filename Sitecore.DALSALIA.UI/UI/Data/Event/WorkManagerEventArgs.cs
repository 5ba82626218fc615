/*
 * Event data for a job's progress: a message, the job's number, the event arguments it wraps and a
 * long current total, all set once in the constructor.
 */
using System;

namespace Sitecore.DALSALIA.UI.Data.Event
{
    public class WorkManagerEventArgs : EventArgs
    {
        public WorkManagerEventArgs(string message,int number, EventArgs innerArgs, long total)
        {
            Message = message;
            Number = number;
            InnerArgs = innerArgs;
            TotalCurrent = total;

        }

        public EventArgs InnerArgs { get; private set; }

        public string Message { get; private set; }

        public int Number { get; private set; }

        public long TotalCurrent { get; private set; }
    }

}
