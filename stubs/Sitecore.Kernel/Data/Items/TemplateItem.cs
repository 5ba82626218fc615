// Stand-in for the CMS host's Sitecore.Data.Items.TemplateItem: a template's item.
namespace Sitecore.Data.Items
{
  public class TemplateItem
  {
    private readonly Item item;

    public TemplateItem(Item item)
    {
      this.item = item;
    }

    public static explicit operator TemplateItem(Item item)
    {
      return item == null ? null : new TemplateItem(item);
    }

    public ID ID
    {
      get { return item.ID; }
    }

    // The item named by the template item's "__Standard values" field, null where there is none.
    public Item StandardValues
    {
      get
      {
        string id = item.InnerData.Fields[FieldIDs.StandardValues];
        return ID.IsID(id) ? item.Database.GetItem(ID.Parse(id), item.Language) : null;
      }
    }
  }
}
