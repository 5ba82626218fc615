// Stand-in for the CMS host's Sitecore.Data.Items.EditContext: puts an item in editing mode until disposed, then saves it.
using System;

namespace Sitecore.Data.Items
{
  public class EditContext : IDisposable
  {
    private readonly Item item;

    public EditContext(Item item)
    {
      this.item = item;
      item.Editing.BeginEdit();
    }

    public void Dispose()
    {
      item.Editing.EndEdit();
    }
  }
}
