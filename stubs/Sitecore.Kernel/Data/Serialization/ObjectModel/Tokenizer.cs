// Stand-in for the CMS host's Sitecore.Data.Serialization.ObjectModel.Tokenizer: reads the lines of a serialized item (the .item text).
using System.Collections.Specialized;
using System.IO;

namespace Sitecore.Data.Serialization.ObjectModel
{
  public class Tokenizer
  {
    private readonly TextReader reader;

    public Tokenizer(TextReader reader)
    {
      this.reader = reader;
      NextLine();
    }

    // The current line; null at the end of the text.
    public string Line { get; private set; }

    public void NextLine()
    {
      Line = reader.ReadLine();
    }

    public void SkipBlankLines()
    {
      while (Line != null && Line.Trim().Length == 0)
      {
        NextLine();
      }
    }

    // Reads the "name: value" lines of a block up to the blank line that ends them (Line is then that blank line).
    public NameValueCollection ReadHeaders()
    {
      NameValueCollection headers = new NameValueCollection();
      for (; !string.IsNullOrEmpty(Line); NextLine())
      {
        int colon = Line.IndexOf(':');
        if (colon > 0)
        {
          headers[Line.Substring(0, colon).Trim()] = Line.Substring(colon + 1).Trim();
        }
      }
      return headers;
    }

    // Reads the length characters that follow a field's blank line, ends their line and moves to the next one.
    public string ReadContent(int length)
    {
      char[] buffer = new char[length];
      int count = 0, read;
      while (count < length && (read = reader.Read(buffer, count, length - count)) > 0)
      {
        count += read;
      }
      reader.ReadLine();
      NextLine();
      return new string(buffer, 0, count);
    }
  }
}
