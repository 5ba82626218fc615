/*
 * Holds a message template read from XML and filled with parameters before use. The reader must
 * sit on a message element whose five child elements appear in a fixed order. Each message gets a
 * fresh GUID as its unique ID, which callers may replace. Description and ShortDescription throw
 * until Initialize has filled their placeholders.
 */
using System;

namespace Sitecore.UpgradeFramework.Diff.Installer.Messages
{
  using System.Xml;

  [Serializable]
  public class Message : ICloneable
  {
    protected string description;
    protected string shortDescription;
    protected string messageTypeID;
    protected string uniqueMessageID;
    protected string messageGroupDescription;
    protected string messageGroupID;
    protected bool isInitialized;

    /// <summary>
    /// Elements are read strictly in sequence by ReadStartElement, so a reordered or missing child
    /// makes the reader throw.
    /// </summary>
    public Message(XmlReader reader)
    {
      reader.ReadStartElement("message");

      this.description = this.GetNodeValue("description", reader);
      this.shortDescription = this.GetNodeValue("shortdescription", reader);
      this.uniqueMessageID = Guid.NewGuid().ToString();
      this.messageTypeID = this.GetNodeValue("messagetypeid", reader);
      this.messageGroupID = this.GetNodeValue("messagegroupid", reader);
      this.messageGroupDescription = this.GetNodeValue("messagegroupdescription", reader);

      reader.ReadEndElement();
    }

    /// <summary>
    /// isInitialized is not copied, so a clone throws on Description until Initialize is called on
    /// it.
    /// </summary>
    protected Message(Message message)
    {
      this.description = message.description;
      this.shortDescription = message.shortDescription;
      this.messageTypeID = message.messageTypeID;
      this.messageGroupID = message.messageGroupID;
      this.messageGroupDescription = message.messageGroupDescription;
      this.uniqueMessageID = message.uniqueMessageID;
    }

    public string Description
    {
      get
      {
        this.EnsureInitialization();
        return this.description;
      }

      set
      {
        this.EnsureInitialization();
        this.description = value;
      }
    }

    public string ShortDescription
    {
      get
      {
        this.EnsureInitialization();
        return this.shortDescription;
      }
    }

    public string MessageTypeID
    {
      get
      {
        return this.messageTypeID;
      }
    }

    public string MessageGroupDescription
    {
      get
      {
        return this.messageGroupDescription;
      }
    }

    public string MessageGroupID
    {
      get
      {
        return this.messageGroupID;
      }
    }

    /// <summary>
    /// Throws instead of returning an empty ID, so a message whose ID was set to null or empty
    /// can't be used as a key.
    /// </summary>
    public string UniqueMessageID
    {
      get
      {
        if (string.IsNullOrEmpty(this.uniqueMessageID))
        {
          throw new Exception("Message doesn't have unique key.");
        }

        return this.uniqueMessageID;
      }

      set
      {
        this.uniqueMessageID = value;
      }
    }

    /// <summary>
    /// Placeholders are filled by string.Format: "File {0} changed." with ["a.txt"] gives "File
    /// a.txt changed." A placeholder index beyond the parameters throws a FormatException, and a
    /// second call formats the already formatted text again.
    /// </summary>
    public void Initialize(string[] parameters)
    {
      this.description = this.InitializeProperty(this.description, parameters);
      this.shortDescription = this.InitializeProperty(this.shortDescription, parameters);
      this.isInitialized = true;
    }

    protected virtual string InitializeProperty(string property, string[] parameters)
    {
      return string.Format(property, parameters);
    }

    private void EnsureInitialization()
    {
      if (!this.isInitialized)
      {
        throw new Exception("Message is not initialized yet.");
      }
    }

    /// <summary>
    /// Reads one text-only child element and moves past its end tag.
    /// </summary>
    protected virtual string GetNodeValue(string nodeName, XmlReader reader)
    {
      reader.ReadStartElement(nodeName);
      var result = reader.ReadString();
      reader.ReadEndElement();
      return result;
    }

    public object Clone()
    {
      return new Message(this);
    }
  }
}
