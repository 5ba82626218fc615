/*
 * Delays an ASP.NET shutdown while work runs: registering with the hosting environment makes an
 * immediate Stop wait until Dispose releases the guard.
 */
using System;
using System.Threading;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;

namespace Sitecore.UpgradeFramework.Diff.Installer.Installer.Utils
{
  using System.Web.Hosting;

  public class ShutdownGuard : IRegisteredObject, IDisposable
  {
    private ManualResetEvent released = new ManualResetEvent(false);

    public ShutdownGuard()
    {
      HostingEnvironment.RegisterObject(this);
    }

    public void Dispose()
    {
      HostingEnvironment.UnregisterObject(this);
      this.released.Set();
    }

    /// <summary>
    /// A non-immediate stop returns at once. An immediate one blocks until Dispose, then waits one
    /// more second.
    /// </summary>
    public void Stop(bool immediate)
    {
      if (immediate)
      {
        this.released.WaitOne();
        Thread.Sleep(1000);
      }
    }
  }
}
