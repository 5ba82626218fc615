// Stand-in for the CMS host's Sitecore.Caching.Cache: a named cache; its size bound is taken as a count of entries,
// and it is emptied when full.
using System.Collections;
using System.Text.RegularExpressions;

namespace Sitecore.Caching
{
  public class Cache
  {
    private readonly Hashtable entries = Hashtable.Synchronized(new Hashtable());
    private readonly long maxSize;

    public Cache(string name, long maxSize)
    {
      this.maxSize = maxSize;
    }

    public object this[string key]
    {
      get { return entries[key]; }
    }

    // "500", "500KB", "10MB", "1GB": a size in bytes.
    public static long ParseSizeString(string size)
    {
      Match match = Regex.Match(size.Trim(), @"^(\d+)\s*(KB|MB|GB)?$", RegexOptions.IgnoreCase);
      if (!match.Success)
      {
        return 0;
      }
      long value = long.Parse(match.Groups[1].Value);
      switch (match.Groups[2].Value.ToUpperInvariant())
      {
        case "KB": return value << 10;
        case "MB": return value << 20;
        case "GB": return value << 30;
        default: return value;
      }
    }

    public void Add(string key, object value)
    {
      if (entries.Count >= maxSize)
      {
        entries.Clear();
      }
      entries[key] = value;
    }

    public void Remove(string key)
    {
      entries.Remove(key);
    }
  }
}
