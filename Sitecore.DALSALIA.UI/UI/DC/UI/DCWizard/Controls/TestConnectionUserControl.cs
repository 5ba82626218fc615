/*
 * Base connection panel. ProviderArgs builds new arguments from the panel's connection, provider,
 * parameters and overwrite flag on every read, with overwrite false unless a subclass overrides
 * it. TestBeforeStart runs the connection test and, when it fails, shows the result and returns
 * false.
 */
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Data.Form;
using Sitecore.DALSALIA.UI.Message;

namespace Sitecore.DALSALIA.UI.DC.UI.DCWizard.Controls
{
    public partial class TestConnectionUserControl : System.Windows.Forms.UserControl, IProviderArgsBuilder
    {
        public virtual bool DeleteIfExist
        {
            get { return false; }
        }

        public virtual ProviderArgs ProviderArgs
        {
            get { return new ProviderArgs(Connection, Provider, Parameters, DeleteIfExist); }
        }

        public virtual bool TestBeforeStart()
        {
            TestResult result = Test();
            if (!result.IsOk)
            {
                MessageBox.TestResultShow(result, DirectionType);
                return false;
            }
            return true;
        }
    }
}
