// Stand-in for the CMS host's Sitecore.Data.Items.FieldChangeList: the field changes of one save.
using System.Collections;
using System.Collections.Generic;

namespace Sitecore.Data.Items
{
  public class FieldChangeList : List<FieldChange>
  {
    public object SyncRoot
    {
      get { return ((ICollection)this).SyncRoot; }
    }
  }
}
