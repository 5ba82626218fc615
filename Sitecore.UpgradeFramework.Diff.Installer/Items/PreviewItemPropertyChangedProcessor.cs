/*
 * Each override replaces a step that would change the database with one that returns the item it
 * was given, and logging is turned off. The base property processor therefore continues with the
 * original, unchanged item after every step.
 */
using Sitecore.Data;
using Sitecore.Data.Items;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The preview item property changed processor: reports collisions, leaves the item as it is.
  /// </summary>
  public class PreviewItemPropertyChangedProcessor : ItemPropertyChangedProcessor
  {
    protected override void Log(LogLevel level, string text)
    {
    }

    /// <summary>
    /// Returns the child item itself, not a parent; no parent is created in the database.
    /// </summary>
    protected override Item CreateParent(Item item, Database database, string itemPath)
    {
      return item;
    }

    protected override Item ChangeTemplate(string templateID, Item item)
    {
      return item;
    }

    protected override Item ChangeMaster(string masterID, Item item)
    {
      return item;
    }

    /// <summary>
    /// The name is ignored, so the item keeps its current name.
    /// </summary>
    protected override Item RenameItem(string name, Item item)
    {
      return item;
    }

    /// <summary>
    /// The parent is ignored, so the item stays where it is.
    /// </summary>
    protected override Item MoveItem(Item item, Item parent)
    {
      return item;
    }
  }
}
