namespace Sitecore.V6DBConversion
{
  using System;
  using System.Threading;
  using System.Web;
  using Sitecore.Diagnostics;

  /// <summary>
  /// Keeps a long response alive while a step runs: every few seconds writes a blank to the response and flushes it.
  /// The timer's thread has no HttpContext, so the response is taken when the timer starts.
  /// </summary>
  public class KeepAliveTimer : IDisposable
  {
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(20);

    private readonly HttpResponse response;
    private readonly Timer timer;

    public KeepAliveTimer(IOutput output)
    {
      HttpContext context = HttpContext.Current;
      if (context == null)
      {
        return;
      }
      response = context.Response;
      timer = new Timer(Tick, null, Interval, Interval);
    }

    private void Tick(object state)
    {
      lock (this)
      {
        try
        {
          if (response.IsClientConnected)
          {
            response.Write(" ");
            response.Flush();
          }
        }
        catch (Exception ex)
        {
          Log.Error("Keep-alive write failed", ex, typeof(KeepAliveTimer));
        }
      }
    }

    public void Dispose()
    {
      if (timer == null)
      {
        return;
      }
      lock (this)
      {
        timer.Dispose();
      }
    }
  }
}
