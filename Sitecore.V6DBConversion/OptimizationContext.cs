/*
 * While an instance is alive, security checks, link updating and proxies are switched off, a bulk
 * update is open and a keep-alive timer runs; Dispose ends all five in field order.
 */
using System;
using Sitecore;
using Sitecore.Data;
using Sitecore.Data.Proxies;
using Sitecore.Links;
using Sitecore.SecurityModel;

namespace Sitecore.V6DBConversion
{
  public class OptimizationContext : IDisposable
  {
    //turn off unnecessary things
    readonly IDisposable securityDisabler = new SecurityDisabler();
    readonly IDisposable bulkUpdate = new BulkUpdateContext();
    readonly IDisposable linkDisabler = new LinkDisabler();
    readonly IDisposable proxyDisabler = new ProxyDisabler();
    /// <summary>
    /// The timer writes to its own DefaultOutput, not to a caller's output.
    /// </summary>
    readonly IDisposable keepAliveTimer = new KeepAliveTimer(new DefaultOutput());

    public void Dispose()
    {
      securityDisabler.Dispose();
      bulkUpdate.Dispose();
      linkDisabler.Dispose();
      proxyDisabler.Dispose();
      keepAliveTimer.Dispose();
    }
  }
}
