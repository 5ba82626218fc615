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
    public static readonly ID Language = ID.Parse("{EB5B20F0-5FE7-4F95-8D39-79DC2EC2C9EB}");

    public static readonly ID Folder = ID.Parse("{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}");
    public static readonly ID StandardTemplate = ID.Parse("{0FCAA99B-795D-4478-B062-E0ECBD8C8008}");
    public static readonly ID BranchTemplate = ID.Parse("{F92AA85C-C292-4D88-8263-902CE3882183}");
    public static readonly ID TemplateFieldType = ID.Parse("{D567FEAE-F8E9-4890-9D97-6CCEA5329242}");
    public static readonly ID User = ID.Parse("{7EA600F2-66CB-4AF5-BBFB-F48FB01E542A}");
    public static readonly ID Role = ID.Parse("{C587FB31-80F1-4D2E-8E8A-C050DFE533E0}");
  }
}
