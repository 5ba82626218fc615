/*
 * What to do when a command meets a change it did not expect. The diff and the installer
 * name the same three answers in their own words, so each group shares one value: undecided (the
 * install mode decides), don't apply, apply. Ignore writes no flag at all.
 */
namespace Sitecore.UpgradeFramework.Diff
{
  public enum CollisionBehavior
  {
    Undefined = 0,
    None = Undefined,
    Unknown = Undefined,
    NotDefined = Undefined,

    Skip = 1,
    Keep = Skip,
    SkipCommand = Skip,

    Force = 2,
    Overwrite = Force,
    Proceed = Force,
    Replace = Force,
    Continue = Force,

    Ignore = 3
  }
}
