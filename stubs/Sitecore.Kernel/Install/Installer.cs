// Stand-in for the CMS host's Sitecore.Install.Installer: the package installer, whose contexts and sink a plug-in
// installer builds on.
using Sitecore.Install.Framework;

namespace Sitecore.Install
{
  public class Installer
  {
    public static IProcessingContext CreateInstallationContext()
    {
      return new ProcessingContext();
    }

    public static IProcessingContext CreatePreviewContext()
    {
      return new ProcessingContext();
    }

    // A dispatcher with no sinks: the installer adds one per entry prefix it handles.
    public static ISink<PackageEntry> CreateInstallerSink(IProcessingContext context)
    {
      return new SinkDispatcher();
    }

    // The host records the installed package in its own registry; the stand-in keeps no record.
    protected void RegisterPackage(IProcessingContext context)
    {
    }
  }
}
