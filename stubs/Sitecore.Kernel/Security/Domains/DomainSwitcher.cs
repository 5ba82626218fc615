// Stand-in for the CMS host's Sitecore.Security.Domains.DomainSwitcher: makes a domain the context domain while it lives.
using System;

namespace Sitecore.Security.Domains
{
  public class DomainSwitcher : IDisposable
  {
    private readonly Domain previous;

    public DomainSwitcher(Domain domain)
    {
      previous = Context.Domain;
      Context.Domain = domain;
    }

    public void Dispose()
    {
      Context.Domain = previous;
    }
  }
}
