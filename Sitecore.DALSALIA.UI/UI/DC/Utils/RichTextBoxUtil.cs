/*
 * Replaces the last line of a RichTextBox by selecting that text, overwriting it with one space,
 * then appending the new text, and keeps the caret where it was.
 */
using System.Windows.Forms;

namespace Sitecore.DALSALIA.UI.DC.Utils
{
    public class RichTextBoxUtil
    {
        public static void ChangeLastLine(RichTextBox rtb, string line)
        {
            // The start is the total length minus the last line's length: for "ab\ncd", the length
            // is 5, so the start is 3 and the length is 2.
            if (rtb.Lines.Length > 0)
                DeleteText(rtb, rtb.TextLength - rtb.Lines[rtb.Lines.Length - 1].Length, rtb.Lines[rtb.Lines.Length - 1].Length);
            rtb.AppendText(line); 
        }

        /// <summary>
        /// remove a text from a rich text box
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        public static bool DeleteText(RichTextBox rtb, int start, int length)
        {
            int sel = rtb.SelectionStart;
            rtb.Select(start, length);
            rtb.SelectedText = " ";
            bool returnvalue = false;
            if(rtb.Text.Substring(start, 1) == " ")
            {
                returnvalue = true;
            }
            rtb.SelectionStart = sel;
            return returnvalue;
        }
    }
}
