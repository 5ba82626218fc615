/*
 * Loads a text dump of expected item data into a key-to-value map and answers whether a live
 * item's presence, name, template or field value matches it. Each dump line holds an item ID, a
 * second token saying what is recorded ("name", "template" or a field ID) and a URL-encoded value.
 * The first two tokens together form the key. The map is filled once in the constructor and only
 * read afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;

namespace Sitecore.V6DBConversion.Merging
{
  public class ItemDump
  {
    private Dictionary<string, string> _data;

    public ItemDump(string fileName)
    {
      _data = ParseDumpFile(fileName);
    }

    /// <summary>
    /// The file is resolved under /sitecore/admin/upgrade/data/. For a line "{id} name Rich%20Text"
    /// the key is "{id} name" and the value is "Rich Text". Lines with fewer than two tokens are
    /// skipped, and a repeated key makes Add throw.
    /// </summary>
    private static Dictionary<string, string> ParseDumpFile(string name)
    {
      var result = new Dictionary<string, string>();
      using (var fileStream = File.OpenRead(Globals.Server.MapPath("/sitecore/admin/upgrade/data/" + name)))
      {
        using (var reader = new StreamReader(fileStream))
        {
          while (!reader.EndOfStream)
          {
            var line = reader.ReadLine().Trim();
            if (line.Length == 0)
              continue;

            var cut = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (cut.Length < 2)
              continue;

            var key = cut[0] + " " + cut[1];
            var value = Globals.Server.UrlDecode(string.Join(" ", cut, 2, cut.Length - 2));
            result.Add(key, value);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Presence is judged by the item's "name" entry alone.
    /// </summary>
    public bool ItemPresent(Item item)
    {
      var key = item.ID + " name";
      return _data.ContainsKey(key);
    }

    public bool ItemNameExpected(Item item)
    {
      var key = item.ID + " name";
      return _data.ContainsKey(key) && _data[key] == item.Name;
    }

    public bool ItemTemplateExpected(Item item)
    {
      var key = item.ID + " template";
      return _data.ContainsKey(key) && _data[key] == item.TemplateID.ToString();
    }

    /// <summary>
    /// The dump must have an entry exactly when the field has a value, so a field absent from both
    /// counts as expected. When both are present, the trimmed field value is compared, because dump
    /// lines are trimmed when loaded.
    /// </summary>
    public bool FieldValueExpected(Item item, ID fieldId)
    {
      var key = item.ID + " " + fieldId;
      var field = item.Fields[fieldId];
      var hasValue = field != null && field.HasValue;

      if (hasValue != _data.ContainsKey(key))
        return false;

      if (!hasValue)
        return true;

      return _data[key] == field.Value.Trim();
    } 
  }
}
