// Stand-in for the CMS host's Sitecore.Data.Fields.ImageField: an image field, whose value is
// <image mediaid="{ID}" … />.
using System.Text.RegularExpressions;

namespace Sitecore.Data.Fields
{
  public class ImageField
  {
    private readonly Field innerField;

    public ImageField(Field field)
    {
      innerField = field;
    }

    // The media item's ID, ID.Null where the value names none.
    public ID MediaID
    {
      get
      {
        Match match = Regex.Match(innerField.Value, "mediaid\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
        return match.Success && ID.IsID(match.Groups[1].Value) ? ID.Parse(match.Groups[1].Value) : ID.Null;
      }
    }

    public static implicit operator ImageField(Field field)
    {
      return field == null ? null : new ImageField(field);
    }
  }
}
