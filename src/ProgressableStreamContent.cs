/*
 * Copies the inner content's headers and defers length and disposal to it. When sending, it reads
 * the whole inner body into memory and writes it in chunks of at most 4096 bytes. After each chunk
 * it reports bytes sent and the total.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

//================================================================
//! Wraps HTTP content and reports how many bytes were sent of
//! the total while it uploads.
//================================================================
public class ProgressableStreamContent : HttpContent
{
  private const int BUFFER_SIZE = 4096;

  private readonly HttpContent m_content;
  private readonly Action<long, long> m_progress;

  public ProgressableStreamContent(HttpContent content, Action<long, long> progress)
  {
    m_content = content;
    m_progress = progress;
    foreach (var header in content.Headers)
    {
      Headers.TryAddWithoutValidation(header.Key, header.Value);
    }
  }

  protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
  {
    byte[] data = await m_content.ReadAsByteArrayAsync();
    long total = data.Length;
    long sent = 0;
    while (sent < total)
    {
      // Example: a 10000-byte body is written as 4096, 4096 and 1808 bytes, reporting 4096, 8192
      // and 10000.
      int count = (int)Math.Min(BUFFER_SIZE, total - sent);
      await stream.WriteAsync(data, (int)sent, count);
      sent += count;
      m_progress?.Invoke(sent, total);
    }
    // An empty body never enters the loop, so it gets one (0, 0) report here.
    if (total == 0)
    {
      m_progress?.Invoke(0, 0);
    }
  }

  protected override bool TryComputeLength(out long length)
  {
    length = m_content.Headers.ContentLength ?? -1;
    return length >= 0;
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      m_content.Dispose();
    }
    base.Dispose(disposing);
  }
}
