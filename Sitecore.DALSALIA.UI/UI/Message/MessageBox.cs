/*
 * The tool's message boxes: a yes/no confirmation, the warning for an empty required field and
 * the result of a connection test.
 */
using System.Windows.Forms;
using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Test.Data;
using Sitecore.DALSALIA.UI.Controls.Data;
using Sitecore.DALSALIA.UI.Properties;

namespace Sitecore.DALSALIA.UI.Message
{
    public static class MessageBox
    {
        public static DialogResult Confirmation(string text)
        {
            return System.Windows.Forms.MessageBox.Show(text, Resources.CONFIRMATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public static void CannotBeEmpty(string fieldName)
        {
            System.Windows.Forms.MessageBox.Show(Resources.CANNOT_BE_EMPTY.FormatWith(fieldName), Resources.SETTING_WIZARD, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// For example a failed source test shows "Source: " followed by the error message.
        /// </summary>
        public static void TestResultShow(TestResult result, DirectionType direction)
        {
            string side = direction == DirectionType.SOURCE ? Resources.SOURCE : Resources.TARGET;
            if (result.IsOk)
            {
                System.Windows.Forms.MessageBox.Show("{0}: the connection test succeeded.".FormatWith(side), Resources.TEST_RESULT, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("{0}: {1}".FormatWith(side, result.Message), Resources.TEST_RESULT, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
