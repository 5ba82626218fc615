// Stand-in for the CMS host's Sitecore.Data.Items.CoreItem.Builder: builds the data of an item version (definition,
// language, version, field values) to be saved as a whole.
using Sitecore.Collections;
using Sitecore.Globalization;

namespace Sitecore.Data.Items
{
  public class CoreItem
  {
    public class Builder
    {
      private readonly ID itemID;
      private readonly string name;
      private readonly ID templateID;
      private readonly FieldList fields = new FieldList();
      private ID masterID = ID.Null;
      private Language language = Language.Current;
      private Version version = Version.First;

      public Builder(ID itemID, string name, ID templateID, DataManager dataManager)
      {
        this.itemID = itemID;
        this.name = name;
        this.templateID = templateID;
      }

      public ItemData ItemData
      {
        get { return new ItemData(new ItemDefinition(itemID, name, templateID, masterID), language, version, fields); }
      }

      public void SetLanguage(Language value)
      {
        language = value;
      }

      public void SetVersion(Version value)
      {
        version = value;
      }

      public void SetMasterID(ID value)
      {
        masterID = value;
      }

      public void AddField(ID fieldID, string value)
      {
        fields.Add(fieldID, value);
      }
    }
  }
}
