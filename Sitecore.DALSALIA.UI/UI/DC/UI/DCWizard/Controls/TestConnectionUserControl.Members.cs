/*
 * The members each provider panel overrides. A panel that misses one fails loudly when it is read.
 */
using System;
using System.Collections.Generic;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Data.Form;

namespace Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls
{
    public partial class TestConnectionUserControl
    {
        /// <summary>
        /// Overrides build the string from the panel's own controls; the MySQL panels start from
        /// the saved string with MySqlConnectionStringBuilder, so options the panel doesn't show
        /// are kept.
        /// </summary>
        public virtual string Connection
        {
            get { throw new NotImplementedException(); }
        }

        public virtual DataSource Provider
        {
            get { throw new NotImplementedException(); }
        }

        public virtual DirectionType DirectionType
        {
            get { throw new NotImplementedException(); }
        }

        public virtual IDictionary<string, string> Parameters
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Overrides report failure through the returned TestResult instead of throwing: a blank
        /// server gives a failed result holding an ArgumentNullException, and any connection error
        /// is caught and wrapped.
        /// </summary>
        public virtual TestResult Test()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// DCWizard calls this from the panel's Load event with the ProviderArgs saved for that
        /// direction and provider.
        /// </summary>
        public virtual void SetArgs(ProviderArgs args)
        {
            throw new NotImplementedException();
        }
    }
}
