// Stand-in for the CMS host's Sitecore.FieldIDs: IDs of the standard fields.
// The values are the stand-in's own fixed IDs.
using Sitecore.Data;

namespace Sitecore
{
  /// <summary>
  /// Only these thirteen standard fields are defined here; the host's FieldIDs has many more.
  /// </summary>
  public static class FieldIDs
  {
    public static readonly ID Icon = ID.Parse("{49DEC878-1261-40E7-870D-F4B71F7F4019}");
    public static readonly ID Sortorder = ID.Parse("{B6FF5817-3A5F-45AD-8897-B20F69DB53A9}");
    public static readonly ID Style = ID.Parse("{E8970DDC-B1E5-4768-A317-7D89383A198F}");
    public static readonly ID BaseTemplate = ID.Parse("{64C670B2-6956-41FB-B7EA-FEF7DC1D4DEF}");
    public static readonly ID WorkflowState = ID.Parse("{2E70B202-3213-40CE-BA46-7639FB9CD4F9}");
    public static readonly ID StandardValues = ID.Parse("{3C7A1E5B-8D24-4F6A-9B0E-51D2C6F84A17}");
    public static readonly ID Created = ID.Parse("{BCBF1D5B-9171-4C21-926C-9E935354D93B}");
    public static readonly ID Updated = ID.Parse("{8BC3E5CD-F749-4BA7-9055-638AD0AEF35A}");
    public static readonly ID Revision = ID.Parse("{A1F4D16E-D0FC-4A3D-8F28-B6F28D3098B5}");

    public static readonly ID LayoutField = ID.Parse("{E548F575-FDBD-43B7-B845-DB48D0212423}");
    public static readonly ID Branches = ID.Parse("{1856B3F0-1B23-45F8-B707-1F3B521655E0}");
    public static readonly ID Security = ID.Parse("{C26466A7-7AD0-411D-9856-3A14D327D02A}");
    public static readonly ID InheritSecurity = ID.Parse("{AABDF009-34DF-4104-9337-AE28E1B3ADA1}");
  }
}
