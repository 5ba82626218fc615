using System;

namespace Sitecore.DALSALIA.Data.Event
{
    public class EstimatedArgs : EventArgs
    {
        #region Methods

        
        /// <summary>
        /// Gets the total count.
        /// </summary>
        /// <value>The total count.</value>
        public long TotalCount { get; private set; }

        public EstimatedArgs(long totalCount)
        {
            this.TotalCount = totalCount;
        }

        #endregion Methods
    }
}
