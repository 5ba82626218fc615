// Stand-in for the CMS host's Sitecore.IO.StreamUtil: copies a stream from its current position.
using System.IO;

namespace Sitecore.IO
{
  public static class StreamUtil
  {
    public static void Copy(Stream source, Stream target, int blockSize)
    {
      byte[] buffer = new byte[blockSize];
      int read;
      while ((read = source.Read(buffer, 0, blockSize)) > 0)
      {
        target.Write(buffer, 0, read);
      }
    }
  }
}
