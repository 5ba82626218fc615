/*
 * Holds the field differences found in one language and version of an item, as a list of nested
 * field commands built by comparing source and target field sets. Language and version come from
 * the source version. Serializing or loading writes or reads a language/version header and places
 * both values in the context data, so nested field commands can pick them up inside the commands
 * element. Filtering rebuilds the nested list, and the command counts as empty once no changes
 * remain.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Sitecore.Data.Serialization.ObjectModel;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
  public class ChangeVersionCommand : BaseItemCommand
  {
    protected static string commandPrefix = "changedversions";
    protected List<ICommand> changeFieldCommands;
    protected string language;
    protected string version;

    /// <summary>
    /// Used for loading: language, version and the change list are filled by LoadCommand.
    /// </summary>
    public ChangeVersionCommand()
      : base()
    {
      this.changeFieldCommands = new List<ICommand>();
      this.CollisionBehavior = CollisionBehavior.Skip;
    }

    public ChangeVersionCommand(ContentDataItem sourceItem, ContentDataItem targetItem, SyncVersion source, SyncVersion target)
      : base(targetItem)
    {
      this.changeFieldCommands = new List<ICommand>();
      this.language = source.Language;
      this.version = source.Version;

      // Field comparison runs after language and version are set; GetFieldCommands receives the
      // source's language and version explicitly.
      DoInitializeChanges(sourceItem, targetItem, source, target);

      this.CollisionBehavior = CollisionBehavior.Skip;
    }

    public bool HasChanges
    {
      get { return changeFieldCommands.Count > 0; }
    }

    public string Language
    {
      get
      {
        return language;
      }
    }

    public string Version
    {
      get
      {
        return version;
      }
    }

    public IList<ICommand> Changes
    {
      get
      {
        return changeFieldCommands;
      }
    }

    public override string CommandPrefix
    {
      get
      {
        return commandPrefix;
      }
    }

    public override string Description
    {
      get
      {
        StringBuilder builder = new StringBuilder();
        // Produces a header line plus one tab-indented line per nested description, so an item
        // with two changed fields yields three lines.
        builder.AppendFormat("The version of the item '{0}' ('{1}') in language '{2}', version '{3}' has been changed:\n", ItemID, ItemPath, Language, Version);
        foreach (ICommand cmd in changeFieldCommands)
        {
          builder.AppendLine("\t" + cmd.Description);
        }
        return builder.ToString();
      }
    }

    protected void DoInitializeChanges(ContentDataItem sourceItem, ContentDataItem targetItem, SyncVersion source, SyncVersion target)
    {
      changeFieldCommands.AddRange(GetFieldCommands(sourceItem, targetItem, source.Fields, target.Fields, source.Language, source.Version));
    }

    /// <summary>
    /// Nothing is written or read for collision behavior, so a loaded command keeps the Skip value
    /// set in its constructor.
    /// </summary>
    protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context)
    {
    }

    protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context)
    {
    }

    public override void SerializeCommand(XmlWriter writer, SerializationContext context)
    {
      //serialize version and language header
      writer.WriteStartElement("language");
      writer.WriteValue(Language);
      writer.WriteFullEndElement();

      writer.WriteStartElement("version");
      writer.WriteValue(Version);
      writer.WriteFullEndElement();

      // Makes language and version available in the context while nested commands are serialized;
      // both are removed once the commands element is closed.
      context.Data.Add("language", Language);
      context.Data.Add("version", Version);

      //serialize list of field changes
      writer.WriteStartElement("commands");
      foreach (ICommand cmd in changeFieldCommands)
      {
        SerializationCommandFactory.SerializeCommand(cmd, writer, context);
      }
      writer.WriteFullEndElement();

      context.Data.Remove("language");
      context.Data.Remove("version");
    }

    public override void LoadCommand(XmlReader reader, SerializationContext context)
    {
      //load version and language header
      reader.ReadStartElement("language");
      language = reader.ReadString();
      reader.ReadEndElement();

      reader.ReadStartElement("version");
      version = reader.ReadString();
      reader.ReadEndElement();

      context.Data.Add("language", Language);
      context.Data.Add("version", Version);

      //load list of field changes
      if (string.Compare(reader.Name, "commands", true) == 0)
      {
        while (reader.Read() && string.Compare(reader.Name, "commands", true) != 0)
        {
          ICommand command = SerializationCommandFactory.DeserializeCommand(reader, context);
          if (command != null)
          {
            changeFieldCommands.Add(command);
          }
        }
        reader.Read();
      }

      context.Data.Remove("language");
      context.Data.Remove("version");
    }

    public override void ApplyFilter(ICommandFilter filter)
    {
      // A null filter result drops a command; a kept one is filtered recursively and dropped if
      // that leaves it empty. The list is replaced, so a reference taken earlier from Changes
      // still holds the unfiltered commands.
      List<ICommand> changes = new List<ICommand>();
      foreach (ICommand cmd in changeFieldCommands)
      {
        ICommand filtered = filter.FilterCommand(cmd);
        if (filtered != null)
        {
          filtered.ApplyFilter(filter);
          if (!filtered.IsEmpty)
            changes.Add(filtered);
        }
      }
      changeFieldCommands = changes;
    }

    public override bool IsEmpty
    {
      get { return changeFieldCommands.Count == 0; }
    }
  }
}
