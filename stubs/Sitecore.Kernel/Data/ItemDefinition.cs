// Stand-in for the CMS host's Sitecore.Data.ItemDefinition: what a data provider knows of an item besides its fields.
namespace Sitecore.Data
{
  public class ItemDefinition
  {
    public ItemDefinition(ID id, string name, ID templateID, ID masterID)
    {
      ID = id;
      Name = name;
      TemplateID = templateID;
      MasterID = masterID;
    }

    public ID ID { get; }

    public string Name { get; }

    public ID TemplateID { get; }

    public ID MasterID { get; }
  }
}
