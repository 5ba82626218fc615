// Stand-in for the CMS host's Sitecore.Data.ID: an item or field ID, written "{GUID}".
using System;

namespace Sitecore.Data
{
  /// <summary>
  /// Wraps a Guid and compares IDs by that Guid, with Guid.Empty as Null; IsID accepts only text of
  /// at least 32 trimmed characters that Guid.TryParse takes, and ToString writes the Guid
  /// upper-case in braces.
  /// </summary>
  public class ID
  {
    public static readonly ID Null = new ID(Guid.Empty);

    private readonly Guid guid;

    public ID(Guid guid)
    {
      this.guid = guid;
    }

    public static ID NewID
    {
      get { return new ID(Guid.NewGuid()); }
    }

    public Guid Guid
    {
      get { return guid; }
    }

    public bool IsNull
    {
      get { return guid == Guid.Empty; }
    }

    public static bool IsID(string value)
    {
      Guid result;
      return value != null && value.Trim().Length >= 32 && Guid.TryParse(value, out result);
    }

    public static ID Parse(string value)
    {
      return new ID(Guid.Parse(value));
    }

    public static ID Parse(Guid value)
    {
      return new ID(value);
    }

    // Database cells come as a Guid, an ID or text.
    public static ID Parse(object value)
    {
      if (value is Guid)
      {
        return new ID((Guid)value);
      }
      return value as ID ?? Parse(Convert.ToString(value));
    }

    public static bool operator ==(ID a, ID b)
    {
      return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
    }

    public static bool operator !=(ID a, ID b)
    {
      return !(a == b);
    }

    public override bool Equals(object obj)
    {
      ID other = obj as ID;
      return !ReferenceEquals(other, null) && other.guid == guid;
    }

    public override int GetHashCode()
    {
      return guid.GetHashCode();
    }

    public override string ToString()
    {
      return guid.ToString("B").ToUpperInvariant();
    }

    public ID(string value) : this(Guid.Parse(value))
    {
    }

    public static ID Parse(ID value)
    {
      return value;
    }

    // The ID the text holds, else the default.
    public static ID Parse(string value, ID defaultValue)
    {
      return IsID(value) ? Parse(value) : defaultValue;
    }

    public static bool IsNullOrEmpty(ID id)
    {
      return ReferenceEquals(id, null) || id.IsNull;
    }

    public Guid ToGuid()
    {
      return guid;
    }

    public ShortID ToShortID()
    {
      return new ShortID(this);
    }
  }
}
