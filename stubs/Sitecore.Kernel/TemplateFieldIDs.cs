// Stand-in for the CMS host's Sitecore.TemplateFieldIDs: IDs of the fields of a template field item.
// The values are the stand-in's own fixed IDs.
using Sitecore.Data;

namespace Sitecore
{
  public static class TemplateFieldIDs
  {
    public static readonly ID Type = ID.Parse("{12CE2CC5-8CBF-4375-8A44-ABF05860E707}");
    public static readonly ID Source = ID.Parse("{1BD48CE2-094C-434A-945E-2E928EAB0BC3}");
    public static readonly ID Title = ID.Parse("{06853548-13D6-4832-90DE-1282492E25B6}");
    public static readonly ID ToolTip = ID.Parse("{9F1E5980-6653-4012-9153-AD05B8D42BB2}");
    public static readonly ID Description = ID.Parse("{4AA0048A-D65D-4202-B1D2-40745C8872C1}");
    public static readonly ID HelpLink = ID.Parse("{3520C911-0655-47CC-AEF3-045D9D78F250}");
    public static readonly ID Shared = ID.Parse("{F5E06117-958B-4419-9342-722B6C6B1FEC}");
    public static readonly ID Unversioned = ID.Parse("{A2CD4C02-DCA5-40AD-BC65-E6A61DEFE5ED}");
    public static readonly ID DefaultValue = ID.Parse("{E04D1F36-343B-4F8E-B8EC-9F63B6370B3E}");
    public static readonly ID ResetBlank = ID.Parse("{81B99720-4DAE-4875-8B47-85FF8BFDDD28}");
  }
}
