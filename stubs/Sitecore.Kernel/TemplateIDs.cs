// Stand-in for the CMS host's Sitecore.TemplateIDs: IDs of the templates that define templates.
// The values are the stand-in's own fixed IDs, except where the project's code names the host's.
using Sitecore.Data;

namespace Sitecore
{
  public static class TemplateIDs
  {
    public static readonly ID Template = ID.Parse("{142E84FE-8FAC-4258-83E4-1775A7E1C8C4}");
    public static readonly ID TemplateSection = ID.Parse("{2D960576-027A-401B-B8AD-06075C18A8F3}");
    public static readonly ID TemplateField = ID.Parse("{455A3E98-A627-4B40-8035-E683A0331AC7}");
    public static readonly ID BranchTemplate = ID.Parse("{4ED89446-FB68-4005-83AA-AA334385908F}");
    public static readonly ID Folder = ID.Parse("{75398457-0C14-4CB3-9B73-20593BBB17F0}");
    public static readonly ID Language = ID.Parse("{EB5B20F0-5FE7-4F95-8D39-79DC2EC2C9EB}");
  }
}
