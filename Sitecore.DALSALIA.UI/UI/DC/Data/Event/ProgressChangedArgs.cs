/*
 * Event data that carries one total count, set once when the object is created.
 */
using System;

namespace Sitecore.DALSALIA.UI.DC.Data.Event
{
    public class ProgressChangedArgs : EventArgs
    {
        public ProgressChangedArgs(long maxCount)
        {
            MaxCount = maxCount;
        }

        public long MaxCount { get; private set; }
    }
}
