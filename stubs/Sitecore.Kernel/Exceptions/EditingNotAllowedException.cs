// Stand-in for the CMS host's Sitecore.Exceptions.EditingNotAllowedException: a field set on an item not in editing mode.
using System;

namespace Sitecore.Exceptions
{
  public class EditingNotAllowedException : Exception
  {
    public EditingNotAllowedException(string message) : base(message)
    {
    }
  }
}
