/*
 * Describes a change to a single field of an item, carrying the field's ID and name plus the
 * language and version it belongs to. Serialization writes the fieldid and fieldname elements in
 * that order and reads them back in the same order. It then hands off to the subclass's
 * field-specific part while the ID and name sit in the shared context data. On load, language and
 * version come from the context, as set by an enclosing command such as ChangeVersionCommand.
 */
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.Data.Serialization.ObjectModel;
using Sitecore.UpgradeFramework.Diff.Utils;
using System;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
  public abstract class BaseFieldCommand : BaseItemCommand
  {

    protected string language;
    protected string version;
    protected string fieldName;
    protected string fieldID;

    /// <summary>
    /// Leaves field ID and name null until LoadCommand fills them; language and version start
    /// empty, so IsShared is true until they are set.
    /// </summary>
    internal BaseFieldCommand()
      : base()
    {
      language = string.Empty;
      version = string.Empty;
    }

    public BaseFieldCommand(ContentDataItem item, SyncField field)
      : base(item)
    {
      fieldName = field.FieldName;
      fieldID = field.FieldID;
      language = string.Empty;
      version = string.Empty;
    }

    public abstract void LoadFieldCommand(XmlReader reader, SerializationContext context);

    public abstract void SerializeFieldCommand(XmlWriter writer, SerializationContext context);

    public string FieldID
    {
      get
      {
        return fieldID;
      }
    }

    public string FieldName
    {
      get
      {
        return fieldName;
      }
    }

    public string Language
    {
      get
      {
        return language;
      }
      set
      {
        language = value;
      }
    }

    public string Version
    {
      get
      {
        return version;
      }
      set
      {
        version = value;
      }
    }

    public virtual bool IsShared
    {
      get
      {
        // True when either value is null or empty; for example Language 'en' with Version ''
        // counts as shared.
        return String.IsNullOrEmpty(Version) || string.IsNullOrEmpty(Language);
      }
    }

    public override void SerializeCommand(XmlWriter writer, SerializationContext context)
    {
      writer.WriteStartElement("fieldid");
      writer.WriteValue(FieldID);
      writer.WriteFullEndElement();

      writer.WriteStartElement("fieldname");
      writer.WriteValue(FieldName);
      writer.WriteFullEndElement();

      // The field ID and name are put in the context for the subclass and any nested
      // serialization, then removed afterwards so later commands do not see them.
      context.Data.Add("fieldid", FieldID);
      context.Data.Add("fieldname", FieldName);
      SerializeFieldCommand(writer, context);
      context.Data.Remove("fieldid");
      context.Data.Remove("fieldname");
    }

    public override void LoadCommand(XmlReader reader, SerializationContext context)
    {
      reader.ReadStartElement("fieldid");
      fieldID = reader.ReadString();
      reader.ReadEndElement();

      reader.ReadStartElement("fieldname");
      fieldName = reader.ReadString();
      reader.ReadEndElement();

      context.Data.Add("fieldid", FieldID);
      context.Data.Add("fieldname", FieldName);

      // Language and version are not stored with the field; they are taken from context entries an
      // enclosing command added, and stay empty when those entries are absent.
      if (context.Data.ContainsKey("version"))
      {
         version = context.Data["version"] as string;
      }
      if (context.Data.ContainsKey("language"))
      {
         language = context.Data["language"] as string;
      }

      LoadFieldCommand(reader, context);
      context.Data.Remove("fieldid");
      context.Data.Remove("fieldname");
    }
  }
}
