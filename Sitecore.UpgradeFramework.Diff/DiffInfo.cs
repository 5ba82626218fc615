/*
 * Holds a complete diff result: header data (format version, build date, title, readme, tag,
 * recommended install mode) and the list of top-level commands. It writes everything as a
 * diffResult XML document, either to a given stream or to Upgrade.xml inside a folder. It reads
 * that document back expecting the elements in the same fixed order. The folder-based overloads
 * also put a filesRootPath entry, pointing at the Files subfolder, into the serialization context
 * shared with every command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Sitecore.Diagnostics;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff
{
  public class DiffInfo
  {
    public static readonly string OutputFileName = "Upgrade.xml";
    public static readonly string FilesRoot = "Files";
    private IList<ICommand> commands;
    private DateTime buildDate;
    private string title;
    private string readme;
    private string tag;
    /// <summary>
    /// Fixed format version written on save; LoadDiff skips the stored value, so a loaded instance
    /// reports this one too.
    /// </summary>
    private string version = "1.0";
    private string installMode;

    /// <summary>
    /// Used only by LoadDiff, which fills the fields directly; buildDate stays at the default
    /// DateTime value if the file has no date text.
    /// </summary>
    private DiffInfo() { }

    /// <summary>
    /// Defaults to empty title, readme and tag, and the current local time as build date.
    /// </summary>
    public DiffInfo(IList<ICommand> commands) :
      this(commands, string.Empty, string.Empty, DateTime.Now, string.Empty)
    {
    }

    public DiffInfo(IList<ICommand> commands, string title, string readme, string tag) :
      this(commands, title, readme, DateTime.Now, tag)
    {
    }

    public DiffInfo(IList<ICommand> commands, string title, string readme, DateTime buildDate, string tag)
    {
      this.commands = commands;
      this.title = title;
      this.readme = readme;
      this.buildDate = buildDate;
      this.tag = tag;
    }

    public DateTime BuildDate
    {
      get
      {
        return buildDate;
      }
    }

    public string Version
    {
      get { return this.version; }
    }

    public string Title
    {
      get { return title; }
      set { title = value; }
    }

    public string Readme
    {
      get { return readme; }
      set { readme = value; }
    }

    public string Tag
    {
      get { return tag; }
    }
    public string InstallMode
    {
      // Never returns null; an unset mode reads as an empty string.
      get { return installMode ?? string.Empty; }
      set { installMode = value; }
    }
    public IList<ICommand> Commands
    {
      get { return commands; }
    }

    public void SetInstallMode(InstallMode installMode)
    {
      this.installMode = installMode.ToString();
    }

    public void ClearInstallMode()
    {
      this.installMode = string.Empty;
    }

    public void Serialize(string folderPath)
    {
      if (!Directory.Exists(folderPath))
      {
        throw new System.Exception(string.Format("Result cannot be saved: Directory '{0}' not found.", folderPath));
      }

      // FileMode.Create overwrites an existing Upgrade.xml. For folder 'pkg' the file is
      // pkg/Upgrade.xml (platform separator), and the context's filesRootPath is the Files
      // subfolder beside it.
      using (FileStream stream = new FileStream(Path.Combine(folderPath, OutputFileName), FileMode.Create, FileAccess.Write, FileShare.Write))
      {
        SerializationContext context = SerializationCommandFactory.GetSerializationContext();
        context.Data.Add("filesRootPath", Path.Combine(folderPath, FilesRoot));
        Serialize(stream, context);
      }
    }

    public void Serialize(Stream stream)
    {
      // Unlike the folder overload, the context gets no filesRootPath entry.
      Serialize(stream, SerializationCommandFactory.GetSerializationContext());
    }

    protected void Serialize(Stream stream, SerializationContext context)
    {
      // Element order here must match LoadDiff, which reads builddate, title, readme and tag in
      // sequence with ReadStartElement and fails on a different name.
      XmlWriter writer = SerializationUtil.GetWriter(stream);

      writer.WriteStartElement("diffResult");

      writer.WriteStartElement("version");
      writer.WriteValue(Version);
      writer.WriteFullEndElement();

      //save build date
      writer.WriteStartElement("builddate");
      // Stored as an ISO date string via DateUtil so LoadDiff can convert it back.
      writer.WriteValue(DateUtil.ToIsoDate(buildDate));
      writer.WriteFullEndElement();
      //save title
      writer.WriteStartElement("title");
      writer.WriteValue(Title);
      writer.WriteFullEndElement();

      //safe readme
      writer.WriteStartElement("readme");
      writer.WriteValue(Readme);
      writer.WriteFullEndElement();

      //safe tag
      writer.WriteStartElement("tag");
      writer.WriteValue(Tag);
      writer.WriteFullEndElement();


      //safe install mode
      SerializationUtil.WriteElement("recommendedmode", InstallMode, writer);

      writer.WriteStartElement("commands");
      //serialize changes
      foreach (ICommand command in commands)
      {
        SerializationCommandFactory.SerializeCommand(command, writer, context);
      }
      writer.WriteFullEndElement();


      writer.WriteFullEndElement();

      writer.Close();
    }

    public static DiffInfo LoadDiff(string folderPath)
    {
      if (!Directory.Exists(folderPath))
      {
        throw new Exception(string.Format("Cannot load data: directory '{0}' not found.", folderPath));
      }

      // Any failure, including a missing Upgrade.xml, is rethrown with a 'Cannot load data:'
      // message and the original exception as inner exception.
      try
      {
        using (FileStream stream = new FileStream(Path.Combine(folderPath, OutputFileName), FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          SerializationContext context = SerializationCommandFactory.GetSerializationContext();
          context.Data.Add("filesRootPath", Path.Combine(folderPath, FilesRoot));
          return LoadDiff(stream, context);
        }
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("Cannot load data: {0}", ex.Message), ex);
      }
    }

    public static DiffInfo LoadDiff(Stream stream)
    {
      return LoadDiff(stream, SerializationCommandFactory.GetSerializationContext());
    }

    private static DiffInfo LoadDiff(Stream stream, SerializationContext context)
    {
      DiffInfo info = new DiffInfo();
      XmlReaderSettings settings = new XmlReaderSettings();
      settings.IgnoreWhitespace = true;
      XmlReader reader = XmlReader.Create(stream, settings);
      // MoveToContent positions on the root diffResult element; Read then steps to its first
      // child, and a document with nothing after the root yields null.
      reader.MoveToContent();

      if (!reader.Read())
        return null;

      // The version element is optional and its text is discarded.
      if (string.Compare(reader.Name, "version", true) == 0)
      {
        reader.ReadStartElement("version");
        reader.ReadString();
        reader.ReadEndElement();
      }

      //load build date
      reader.ReadStartElement("builddate");
      string isoBuildDate = reader.ReadString();
      reader.ReadEndElement();
      if (!string.IsNullOrEmpty(isoBuildDate))
      {
        info.buildDate = DateUtil.IsoDateToDateTime(isoBuildDate);
      }
      //load title
      reader.ReadStartElement("title");
      info.title = reader.ReadString();
      reader.ReadEndElement();

      //load readme
      reader.ReadStartElement("readme");
      info.readme = reader.ReadString();
      reader.ReadEndElement();

      //load tag
      reader.ReadStartElement("tag");
      info.tag = reader.ReadString();
      reader.ReadEndElement();

      string installMode = ReadElement("recommendedmode", reader);
      // Only names defined in InstallMode are accepted (Enum.IsDefined with a string matches
      // case-sensitively); any other value leaves the mode unset, so InstallMode returns an empty
      // string.
      if (!string.IsNullOrEmpty(installMode) && Enum.IsDefined(typeof(InstallMode), installMode))
      {
        info.SetInstallMode((InstallMode)Enum.Parse(typeof(InstallMode), installMode));
      }

      // Non-null after a successful load, even without a commands element.
      info.commands = new List<ICommand>();

      if (string.Compare(reader.Name, "commands", true) == 0)
      {
        while (reader.Read() && string.Compare(reader.Name, "commands", true) != 0)
        {
          ICommand command = SerializationCommandFactory.DeserializeCommand(reader, context);
          // Unlike ChangeVersionCommand, a null from the factory here fails the assertion instead
          // of being skipped.
          Assert.IsNotNull(command, "command");
          info.commands.Add(command);
        }
        reader.Read();
      }

      reader.Close();

      return info;
    }

    protected static string ReadElement(string elemName, XmlReader reader)
    {
      // Case-insensitive check; when the current element has another name, the reader is not moved
      // and null is returned, which makes the element optional.
      if (string.Compare(reader.Name, elemName, true) != 0)
      {
        return null;
      }
      reader.ReadStartElement(elemName);
      string result = reader.ReadString();
      reader.ReadEndElement();
      return result;
    }
  }

}
