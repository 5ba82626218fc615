// Stand-in for the intranet module's Sitecore.Intranet.IntranetTemplateIDs: IDs of the module's templates.
// The values are the stand-in's own fixed IDs.
using Sitecore.Data;

namespace Sitecore.Intranet
{
  public static class IntranetTemplateIDs
  {
    public static readonly ID SlideShow = ID.Parse("{6B1E2A4C-3D5F-4E71-8A92-B0C4D6E8F153}");
  }
}
