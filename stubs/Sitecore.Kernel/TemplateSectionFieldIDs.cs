// Stand-in for the CMS host's Sitecore.TemplateSectionFieldIDs: IDs of the fields of a template section item.
// The values are the stand-in's own fixed IDs.
using Sitecore.Data;

namespace Sitecore
{
  public static class TemplateSectionFieldIDs
  {
    public static readonly ID Control = ID.Parse("{30F67D4F-1B3E-400A-BBE5-B98D7212C96B}");
    public static readonly ID HideFields = ID.Parse("{2F52BEA9-DD2A-45C3-9757-6AF99846B26D}");
    public static readonly ID HiddenByDefault = ID.Parse("{C3431BC9-38D6-4AD4-94EF-4CE6F02B8ECD}");
  }
}
