/*
 * Writes a text dump of the item at the entered path, and of every item that Utils.IterateItems
 * hands to the callback from it, taken from a database picked in a list filled on first load with
 * the configured database names. Each output line starts with an item ID, then either "name",
 * "template" or a field ID, then the value. Names and field values are URL-encoded so that spaces
 * or line breaks inside a value cannot split it across lines.
 */
namespace Sitecore.V6DBConversion
{
  using System;
  using System.IO;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using Sitecore.V6DBConversion.Processors;
  using Sitecore.V6DBConversion.Web;
  using Data;
  using Data.Fields;
  using Data.Items;
  using SecurityModel;
  using StringExtensions;

  public class CreateDump : AdminPage
  {
    #region Fields

    protected HtmlForm mainForm;
    protected TextBox txtFileName;
    protected DropDownList lstDatabase;
    protected TextBox txtItemPath;
    protected Button btnGo;

    #endregion

    #region Event handlers

    protected void Page_Load(object sender, EventArgs e)
    {
      if (!this.IsPostBack)
      {
        Utils.AddRange(this.lstDatabase.Items, Configuration.Factory.GetDatabaseNames());
      }
    }

    #endregion

    #region Button click methods

    protected void btnGo_Click(object sender, EventArgs e)
    {
      // An empty file name ends the click silently, with no message.
      if (this.txtFileName.Text.IsNullOrEmpty())
      {
        return;
      }

      var database = Configuration.Factory.GetDatabase(this.lstDatabase.SelectedValue, true);

      Item parentItem;
      // Security is disabled for the lookup and the walk, so items and fields are read regardless
      // of the current user's access rights.
      using (new SecurityDisabler())
      {
        parentItem = database.GetItem(this.txtItemPath.Text);
      }

      if (parentItem == null)
      {
        Utils.Out("Cannot find item");
        return;
      }

      // The entered name is resolved with Server.MapPath, and File.Create overwrites any existing
      // file at that path.
      var fileName = this.Server.MapPath(this.txtFileName.Text);
      using (var fileStream = File.Create(fileName))
      {
        using (var writer = new StreamWriter(fileStream))
        {
          using (new SecurityDisabler())
          {
            Utils.IterateItems(
                parentItem, 
                item =>
                    {
                      writer.Write(item.ID);
                      writer.Write(" name ");
                      writer.WriteLine(Server.UrlEncode(item.Name));

                      writer.Write(item.ID);
                      writer.Write(" template ");
                      writer.WriteLine(item.TemplateID);

                      foreach (Field field in item.Fields)
                      {
                        // Fields listed in FieldTypesProcessor.FieldsToIgnore are left out of the
                        // dump.
                        if (FieldTypesProcessor.FieldsToIgnore.Contains(field.ID))
                        {
                          continue;
                        }

                        writer.Write(item.ID);
                        writer.Write(" ");
                        writer.Write(field.ID);
                        writer.Write(" ");
                        // Trim removes leading and trailing whitespace before encoding, so a value
                        // of " a b " is written as "a+b".
                        writer.WriteLine(Server.UrlEncode(field.Value.Trim()));
                      }
                    });
          }
        }
      }

      Utils.Out("Done.");
    }

    #endregion
  }
}
