/*
 * Writes field-type definitions from a chosen database to a text file on the server. On first load
 * the page fills the database list. A click resolves the field-types folder with security disabled
 * and passes it to Utils.IterateItems. For each visited item it writes a name line and a template
 * line, then one line per field not in the ignore list, each line starting with the item ID.
 */
namespace Sitecore.V6DBConversion
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using Sitecore;
  using Sitecore.Configuration;
  using Sitecore.Data;
  using Sitecore.Data.Fields;
  using Sitecore.Data.Items;
  using Sitecore.Diagnostics;
  using Sitecore.SecurityModel;
  using Sitecore.StringExtensions;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;

  public partial class FillFieldsInformation : Web.AdminPage
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      // Filling only on first load keeps the user's selection; refilling on postback would reset
      // SelectedValue.
      if (!this.IsPostBack)
      {
        Utils.AddRange(this.lstDatabase.Items, Factory.GetDatabaseNames());
      }
    }

    protected void btnGo_Click(object sender, EventArgs e)
    {
      // An empty file name does nothing and shows no message.
      if (this.txtFileName.Text.IsNullOrEmpty())
      {
        return;
      }

      var database = Factory.GetDatabase(this.lstDatabase.SelectedValue, true);
      Item fieldsFolder;

      using (new SecurityDisabler())
      {
        fieldsFolder = database.GetItem(Processors.FieldTypesProcessor.FieldTypesItemPath);
      }

      if (fieldsFolder == null)
      {
        Utils.Out("Cannot find 'field types' item");
      }
      else
      {
        var fileName = this.Server.MapPath(this.txtFileName.Text);

        // File.Create overwrites an existing file at the mapped path.
        using (var fileStream = File.Create(fileName))
        {
          using (var streamWriter = new StreamWriter(fileStream))
          {
            using (new SecurityDisabler())
            {
              Utils.IterateItems(
                fieldsFolder,
                item =>
                {
                  streamWriter.Write(item.ID.ToString());
                  streamWriter.Write(" name ");
                  // URL-encoding keeps spaces and newlines from breaking the space-separated,
                  // one-record-per-line format, so "Single-Line Text" becomes "Single-Line+Text".
                  streamWriter.WriteLine(this.Server.UrlEncode(item.Name));
                  streamWriter.Write(item.ID.ToString());
                  streamWriter.Write(" template ");
                  streamWriter.WriteLine(item.TemplateID);

                  foreach (Field field in item.Fields)
                  {
                    if (Processors.FieldTypesProcessor.FieldsToIgnore.Contains(field.ID))
                    {
                      continue;
                    }

                    streamWriter.Write(item.ID.ToString());
                    streamWriter.Write(" ");
                    streamWriter.Write(field.ID);
                    streamWriter.Write(" ");
                    // The value is trimmed before encoding, so surrounding whitespace is not
                    // written.
                    streamWriter.WriteLine(this.Server.UrlEncode(field.Value.Trim()));
                  }
                });
            }
          }
        }

        Utils.Out("Done.");
      }
    }
  }
}
