/*
 * Groups one adapter setup: the IAdapter sequence for incoming data, the sequence for outgoing
 * data, and the IgnoreColumn rules. The three sequences are stored as given, and the constructor
 * does not check them.
 */
namespace Sitecore.DALSALIA.Data.Provider.Adapter
{
    using System.Collections.Generic;

    using Sitecore.DALSALIA.Data.Provider.Adapter.Ignore;

    public class DbAdapter
    {
        #region Constructors and Destructors

        public DbAdapter(
            IEnumerable<IAdapter> inAdapters, IEnumerable<IAdapter> outAdapters, IEnumerable<IgnoreColumn> ignoreColumns)
        {
            this.InAdapters = inAdapters;
            this.OutAdapters = outAdapters;
            this.IgnoreColumns = ignoreColumns;
        }

        #endregion

        #region Public Properties

        public IEnumerable<IgnoreColumn> IgnoreColumns { get; private set; }

        public IEnumerable<IAdapter> InAdapters { get; private set; }

        public IEnumerable<IAdapter> OutAdapters { get; private set; }

        #endregion
    }
}
