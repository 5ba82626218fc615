/*
 * Shared helpers for the conversion pages: unique file naming, item existence checks and a
 * recursive item walk, extensions for list and panel web controls, and a progress output channel.
 * Out, Warn and Error check a per-request on/off switch, then write to the HTTP response with an
 * immediate flush, or to trace output when there is no request, and copy the text to any stream
 * writers attached for the current request. Both the switch and the attached writers live in
 * HttpContext.Items, so they last for one request only.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Diagnostics;
using Sitecore.StringExtensions;
using Sitecore.SecurityModel;
using Sitecore.Security.Authentication;
using Sitecore.Security.Accounts;
using Control = System.Web.UI.Control;
using Sitecore.Data.Items;
using Sitecore.Caching;

namespace Sitecore.V6DBConversion
{
    public static class Utils
    {
        /// <summary>
        /// Returns a path that names no existing file by appending a three-digit counter to the
        /// name. Example: if '/temp/log.txt' exists, '/temp/log.001.txt' is tried, then '.002' and
        /// so on. A path containing a backslash is treated as physical and the physical result is
        /// returned; otherwise the folder part of the virtual path is kept and only the name
        /// changes.
        /// </summary>
        public static string GetUniqueFilename(string filePath)
        {
            Assert.ArgumentNotNullOrEmpty(filePath, "filename");
            bool isPhysical = filePath.IndexOf('\\') >= 0;

            string fileName = IO.FileUtil.GetValidFilePath(filePath);
            
            string physicalFileName = IO.FileUtil.MapPath(fileName);
            string physicalFolderPath = Path.GetDirectoryName(physicalFileName);
            string name = Path.GetFileNameWithoutExtension(physicalFileName);
            string ext = Path.GetExtension(physicalFileName);
            int c = 1;
            string uniqueName = name;
            // The check runs against the mapped physical file, so a virtual input is tested where
            // it would actually be written.
            while (IO.FileUtil.FileExists(physicalFileName))
            {
                uniqueName = name + '.' + c.ToString("000");
                physicalFileName = physicalFolderPath + "\\" + uniqueName + ext;
                c++;
            }
            if (isPhysical)
            {
                return physicalFileName;
            }

            int i = fileName.LastIndexOf('/');
            if (i < 0)
            {
                return uniqueName + ext;
            }

            return fileName.Substring(0, i + 1) + uniqueName + ext;
        }

        /// <summary>
        /// Security is disabled so an item hidden from the current user still counts as existing.
        /// </summary>
        public static bool ItemExists(string databaseName, ID id)
        {
            bool itemExist;
            using (new SecurityDisabler())
            {
                itemExist = Factory.GetDatabase(databaseName, true).GetItem(id) != null;
            }
            return itemExist;
        }

        public delegate void ActionOnItemDelegate(Item item);
        
        public static void IterateItems(Database database, ActionOnItemDelegate action)
        {
            using (new SecurityDisabler())
            {
                IterateItems(database.GetRootItem(), action);
            }
        }

        /// <summary>
        /// Visits the item before its children, depth first; child IDs come straight from the data
        /// source, and a child that cannot be loaded is skipped together with its subtree. This
        /// overload runs under the caller's security context.
        /// </summary>
        public static void IterateItems(Item item, ActionOnItemDelegate action)
        {
            if (item == null)
            {
                return;
            }
            action(item);
            var ids = item.Database.DataManager.DataSource.GetChildIDs(item.ID);
            foreach (ID id in ids)
            {
                Item childItem = item.Database.GetItem(id);
                IterateItems(childItem, action);
            }
        }

        /// <summary>
        /// Adds range of items to the end of the ListItemCollection.
        /// </summary>
        /// <param name="list">The string array to add.</param>
        public static void AddRange(this ListItemCollection listItemCollection, String[] list)
        {
            AddRange(listItemCollection, list, false);
        }

        /// <summary>
        /// Adds range of items to the end of the ListItemCollection.
        /// </summary>
        /// <param name="list">The string array to add.</param>
        /// <param name="selected">The selected value for all elements in a list.</param>
        public static void AddRange(this ListItemCollection listItemCollection, String[] list, bool selected)
        {
            foreach(string item in list)
            {
                // Each string becomes the item's text, and with no separate value set the text
                // also serves as its value.
                listItemCollection.Add(new ListItem(item) {Selected = selected});
            }
        }

        /// <summary>
        /// Gets a collection of selected values.
        /// </summary>
        /// <returns>If no items are selected, an empty string array.</returns>
        public static string[] GetSelectedValues(this CheckBoxList cbl)
        {
            // Values are collected in the order the items appear in the list.
            List<string> values = new List<string>();
            foreach (ListItem item in cbl.Items)
            {
                if (item.Selected)
                {
                    values.Add(item.Value);
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Appends the parameters to the current request URL and shows that URL in a full-size
        /// iframe added to the panel. Example: for 'page.aspx?a=1' and b=2 the frame loads
        /// 'page.aspx?a=1&amp;b=2'; without an existing query the first separator is '?'.
        /// </summary>
        public static void ShowFrame(this System.Web.UI.WebControls.Panel panel, NameValueCollection parameters)
        {
            Assert.ArgumentNotNull(parameters, "parameters");
            Assert.IsTrue(parameters.Count > 0, "It should be at least one parameter");
            var fullPath = HttpContext.Current.Request.Url.ToString();

            var sb = new StringBuilder(fullPath);
            int i;
            for (i = 0; i < parameters.Count; i++)
            {
                sb.Append(i == 0 ? ((fullPath.Contains("?")) ? "&" : "?") : "&");
                sb.Append(HttpContext.Current.Server.UrlEncode(parameters.Keys[i]));
                sb.Append('=');
                sb.Append(HttpContext.Current.Server.UrlEncode(parameters[i]));

            }
            // Keys and values were URL-encoded above; the whole URL is then HTML-attribute-encoded
            // so it cannot break out of the quoted src attribute.
            var strHtml = "<iframe src='{0}' width='100%' height='100%' />".FormatWith(HttpUtility.HtmlAttributeEncode(sb.ToString()));
            Literal frame = new Literal { Text = strHtml };
            panel.Controls.Add(frame);
        }

        /// <summary>
        /// Created lazily per request in HttpContext.Items, so writers attached in one request
        /// never receive output from another.
        /// </summary>
        private static List<StreamWriter> OutputStreams
        {
            get
            {
                string key = typeof(Utils).FullName + "_Ouput";
                List<StreamWriter> result = HttpContext.Current.Items[key] as List<StreamWriter>;
                if (result == null)
                {
                    result = new List<StreamWriter>();
                    HttpContext.Current.Items[key] = result;
                }
                return result;
            }
        }

        /// <summary>
        /// An attached writer receives every message written through OutInternal until it is
        /// detached; this class never closes it.
        /// </summary>
        public static void AttachOutput(StreamWriter streamWriter)
        {
            OutputStreams.Add(streamWriter);
        }

        public static void DetachOutput(StreamWriter streamWriter)
        {
            OutputStreams.Remove(streamWriter);
        }

        private static void OutInternal(string value, bool lineBreak)
        {
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                if (lineBreak)
                {
                    value += "<br>";
                }
                context.Response.Write(value);
                try
                {
                    // Flushing after each message lets the browser show progress while a long
                    // conversion still runs; if flushing fails, the error is logged and the
                    // response is ended.
                    context.Response.Flush();
                }
                catch (Exception ex)
                {
                    Log.Error("Response.Flush attempt failed", ex, typeof(Utils));
                    context.Response.End();
                }
            }
            else
            {
                // With no HTTP context the text goes to trace listeners instead.
                Trace.TraceInformation(value);
                
            }
            // Writers get the message on one line followed by a '<br/>' line when a break is
            // requested, or the bare text otherwise.
            OutputStreams.ForEach(writer =>
                                      {
                                          if (lineBreak)
                                          {
                                              writer.WriteLine(value);
                                              writer.WriteLine("<br/>");
                                          }
                                          else
                                          {
                                              writer.Write(value);
                                          }
                                      });
        }

        /// <summary>
        /// Defaults to true when never set in this request; setting false silences Out, Warn and
        /// Error for the rest of the request.
        /// </summary>
        public static bool OutputEnabled
        {
            get
            {
                string key = typeof(Utils).FullName +"OutputEnabled";
                var res = (bool?)HttpContext.Current.Items[key];
                return !res.HasValue || res.Value;
            }
            set
            {
                string key = typeof(Utils).FullName + "OutputEnabled";
                HttpContext.Current.Items[key] = value;
            }
        }

        public static void Out(string message, string style)
        {
            if (!OutputEnabled)
            {
                return;
            }
            string text = message;
            // A styled message is wrapped in a div, which already starts a new block, so no extra
            // line break is added; unstyled text gets one.
            if (!style.IsNullOrEmpty())
            {
                text = "<div style='{0}'>{1}</div>".FormatWith(style, text);
                OutInternal(text, false);
                return;
            }
            OutInternal(text, true);
        }

        public static void Out(string message, bool lineBreak)
        {
            if (!OutputEnabled)
            {
                return;
            }
            OutInternal(message, lineBreak);
        }

        public static void Out(string message)
        {
            Out(message, (string)null);
        }

        public static void Warn(string message)
        {
            if (!OutputEnabled)
            {
                return;
            }

            // Shown in blue with a '##Warning:' prefix through the styled path.
            Out("##Warning: " + message, "color:blue");
        }

        public static void Error(string message, Exception e)
        {
            if (!OutputEnabled)
            {
                return;
            }
            // The message is HTML-encoded before display and before logging. Example: 'Bad <id>'
            // with an exception shows '##Error: Bad &lt;id&gt;. See the log file for the details.'
            // in red.
            message = HttpContext.Current.Server.HtmlEncode(message);
            Out("##Error: " + message.Trim() + (message.Trim().EndsWith(".") ? string.Empty : ".") + (e != null ? " See the log file for the details." : string.Empty), "color:red");
            // Logging happens only with an exception, and only while output is enabled, because
            // the method returns early otherwise.
            if (e != null)
            {
                Log.Error(message, e, typeof(Utils));
            }
        }
    }
}
