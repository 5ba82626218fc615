// Stand-in for the CMS host's stream holder of a package entry: the entry's content as a stream.
using System.IO;

namespace Sitecore.Install.Framework
{
  public class StreamHolder
  {
    public StreamHolder(Stream stream)
    {
      Stream = stream;
    }

    public Stream Stream { get; }
  }
}
