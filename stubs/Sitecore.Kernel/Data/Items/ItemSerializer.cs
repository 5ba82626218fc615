// Stand-in for the CMS host's Sitecore.Data.Items.ItemSerializer: an item as XML and back. The stand-in's own form:
// <item id="{ID}" name="Name" tid="{TemplateID}" language="en" version="1"><fields><field id="{FieldID}">value</field>…</fields>
// <item …/>…</item>, subitems inside their parent; language and version are "en" and 1 where left out.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Sitecore.Data.Managers;
using Sitecore.Globalization;

namespace Sitecore.Data.Items
{
  public static class ItemSerializer
  {
    internal static string GetItemXml(Item item, bool includeSubitems)
    {
      StringWriter text = new StringWriter();
      using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
      {
        WriteItem(writer, item, includeSubitems);
      }
      return text.ToString();
    }

    private static void WriteItem(XmlWriter writer, Item item, bool includeSubitems)
    {
      writer.WriteStartElement("item");
      writer.WriteAttributeString("id", item.ID.ToString());
      writer.WriteAttributeString("name", item.Name);
      writer.WriteAttributeString("tid", item.TemplateID.ToString());
      writer.WriteAttributeString("language", item.Language.Name);
      writer.WriteAttributeString("version", item.Version.ToString());
      writer.WriteStartElement("fields");
      foreach (KeyValuePair<ID, string> field in item.InnerData.Fields)
      {
        writer.WriteStartElement("field");
        writer.WriteAttributeString("id", field.Key.ToString());
        writer.WriteString(field.Value);
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
      if (includeSubitems)
      {
        foreach (Item child in item.Children)
        {
          WriteItem(writer, child, true);
        }
      }
      writer.WriteEndElement();
    }

    // Adds the item of the XML, with its subitems, under the parent: with its own IDs unless changeIDs, replacing an item
    // of the same ID in PasteMode.Overwrite. Gives the added item.
    public static Item PasteItemXml(string xml, Item parent, bool changeIDs, PasteMode mode)
    {
      XmlDocument document = new XmlDocument();
      document.LoadXml(xml);
      return Paste(document.DocumentElement, parent, changeIDs, mode);
    }

    private static Item Paste(XmlElement element, Item parent, bool changeIDs, PasteMode mode)
    {
      ID id = changeIDs ? ID.NewID : ID.Parse(element.GetAttribute("id"));
      Item existing = parent.Database.GetItem(id);
      if (existing != null && mode == PasteMode.Overwrite)
      {
        existing.Delete();
      }
      Item item = ItemManager.AddFromTemplate(element.GetAttribute("name"), ID.Parse(element.GetAttribute("tid")), parent, id);
      Language language = Language.Parse(element.HasAttribute("language") ? element.GetAttribute("language") : "en");
      Version version = Version.Parse(element.HasAttribute("version") ? element.GetAttribute("version") : "1");
      ItemChanges changes = new ItemChanges();
      foreach (XmlElement field in element.SelectNodes("fields/field"))
      {
        changes.FieldChanges.Add(new FieldChange(ID.Parse(field.GetAttribute("id")), language, version, field.InnerText, false));
      }
      if (changes.HasFieldsChanged)
      {
        parent.Database.DataManager.SaveItem(item.InnerData.Definition, changes);
      }
      foreach (XmlElement child in element.SelectNodes("item"))
      {
        Paste(child, item, changeIDs, mode);
      }
      return parent.Database.GetItem(id, language);
    }
  }
}
