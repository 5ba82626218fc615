/*
 * Takes the parts lazily from the enumerator and reads each to its end before the next, disposing
 * each spent part. A caller sees one byte sequence it can read once, and Position counts the bytes
 * returned so far.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Sitecore.V6DBConversion.Providers
{
  /// <summary>
  /// One read-only, forward-only stream over the parts of a blob, read in turn.
  /// </summary>
  public class ReadStreamMerger : Stream
  {
    private readonly IEnumerator<Stream> parts;
    private Stream current;
    private long position;

    public ReadStreamMerger(IEnumerable<Stream> parts)
    {
      this.parts = parts.GetEnumerator();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      while (true)
      {
        if (current == null)
        {
          if (!parts.MoveNext())
          {
            return 0;
          }
          current = parts.Current;
        }

        int read = current.Read(buffer, offset, count);
        // A zero-count read returns at once and is not taken as the end of the part.
        if (read > 0 || count == 0)
        {
          position += read;
          return read;
        }

        // A part that returns nothing is finished: it is disposed and the next one is taken, so
        // empty parts are skipped.
        current.Dispose();
        current = null;
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Disposes the part being read and the enumerator; parts not yet reached are never taken.
      if (disposing)
      {
        if (current != null)
        {
          current.Dispose();
        }
        parts.Dispose();
      }
      base.Dispose(disposing);
    }

    public override bool CanRead
    {
      get { return true; }
    }

    public override bool CanSeek
    {
      get { return false; }
    }

    public override bool CanWrite
    {
      get { return false; }
    }

    public override long Length
    {
      get { throw new NotSupportedException(); }
    }

    public override long Position
    {
      get { return position; }
      set { throw new NotSupportedException(); }
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException();
    }
  }
}
