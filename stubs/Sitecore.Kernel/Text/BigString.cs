// Stand-in for the CMS host's Sitecore.Text.BigString: a long text value.
namespace Sitecore.Text
{
  public class BigString
  {
    public string Value { get; set; }
  }
}
