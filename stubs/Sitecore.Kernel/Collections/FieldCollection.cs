// Stand-in for the CMS host's Sitecore.Collections.FieldCollection: an item's fields; enumerated, those of its template and
// those it holds values of.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Data.Templates;

namespace Sitecore.Collections
{
  public class FieldCollection : IEnumerable<Field>
  {
    private readonly Item item;

    internal FieldCollection(Item item)
    {
      this.item = item;
    }

    // A field by its name (in any case) among the template's fields, or by its ID; null where neither the template
    // nor the item's values hold it.
    public Field this[string fieldName]
    {
      get
      {
        bool isID = ID.IsID(fieldName);
        Template template = item.Template;
        TemplateField definition = template == null ? null : Array.Find(template.GetFields(true),
          f => isID ? f.ID == ID.Parse(fieldName) : string.Equals(f.Name, fieldName, StringComparison.OrdinalIgnoreCase));
        ID fieldID = definition != null ? definition.ID : isID ? ID.Parse(fieldName) : null;
        return definition != null || (fieldID != null && item.InnerData.Fields[fieldID] != null) ? new Field(fieldID, item) : null;
      }
    }

    public Field this[ID fieldID]
    {
      get { return this[fieldID.ToString()]; }
    }

    // All values are read with the item.
    public void ReadAll()
    {
    }

    public IEnumerator<Field> GetEnumerator()
    {
      IEnumerable<ID> templateFields = item.Template == null ? new ID[0] : item.Template.GetFields(true).Select(f => f.ID);
      return templateFields.Union(item.InnerData.Fields.Select(value => value.Key)).Select(id => new Field(id, item)).ToList().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
