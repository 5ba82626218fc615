// Stand-in for the CMS host's Sitecore.Data.TemplateRecords: a database's templates by ID.
using Sitecore.Data.Items;

namespace Sitecore.Data
{
  public class TemplateRecords
  {
    private readonly Database database;

    internal TemplateRecords(Database database)
    {
      this.database = database;
    }

    // The template item, null where the ID names no template.
    public Item this[ID id]
    {
      get
      {
        Item item = database.GetItem(id);
        return item != null && item.TemplateID == TemplateIDs.Template ? item : null;
      }
    }
  }
}
