/*
 * Moves Rich Text editor profiles from a content database into the "core" database. Process first
 * renames the database's "Rich Text Default" profile to "Rich Text Medium" when no Medium profile
 * exists, then splits the database's profiles into two groups. Profiles listed in a source dump
 * are merged into their core counterpart by ID with TreeMerger. The rest are patched by
 * FixFieldsValues and copied under the core profiles root, each with a WebEdit Buttons folder.
 * Each profile handled successfully is recycled from the database, the database's profiles root is
 * recycled once empty, and the dumps are parsed lazily and cached in Context.Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Sitecore.Data;
using Sitecore.Data.Events;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.IO;
using Sitecore.Security.Accounts;
using Sitecore.SecurityModel;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Merging;
using Version = Sitecore.Data.Version;

namespace Sitecore.V6DBConversion.Processors
{
  public class HtmlProfilesProcessor
  {
    private IOutput _output;

    public HtmlProfilesProcessor(IOutput output)
    {
      _output = output;
    }

    #region Public methods

    /// <summary>
    /// Returns Skipped when either profiles root is missing. Returns Failed when the core WebEdit
    /// Buttons item is missing, or when a dumped profile or its recycle fails. Otherwise it returns
    /// Successed, even if single copies failed, since those are only reported.
    /// </summary>
    public ProcessingResult Process(Database database)
    {
      var coreDatabase = Client.GetDatabaseNotNull("core");

      using (new OptimizationContext())
      {
        var coreRoot = coreDatabase.GetItem(ProfilesBasePath);
        if (coreRoot == null)
        {
          _output.Info("Can't find 'Html Editor Profiles' item in 'core' database");
          return ProcessingResult.Skipped;
        }

        var dbRoot = database.GetItem(ProfilesBasePath);
        if (dbRoot == null)
        {
          _output.Info("Can't find 'Html Editor Profiles' item in '{0}' database".FormatWith(database.Name));
          return ProcessingResult.Skipped;
        }

        // Only the database side is renamed, and only when that leaves no two profiles named "Rich
        // Text Medium".
        if (dbRoot.Children["Rich Text Medium"] == null)
        {
          var defaultProfile = dbRoot.Children["Rich Text Default"];
          if (defaultProfile != null)
          {
            defaultProfile.Editing.BeginEdit();
            defaultProfile.RuntimeSettings.ReadOnlyStatistics = true;
            defaultProfile.Name = "Rich Text Medium";
            defaultProfile.Editing.EndEdit();

            _output.Info("Profile 'Rich Text Default' has been renamed to 'Rich Text Medium'");
          }
        }

        // This is core's WebEdit Buttons item under Rich Text Default, which is cloned into each
        // copied profile that lacks one.
        var path = FileUtil.MakePath(ProfilesBasePath, WebEditButtonsPath, '/');
        var webEditButtons = coreDatabase.GetItem(path);
        if (webEditButtons == null)
        {
          _output.Info("Cannot find item '{0}'".FormatWith(path));
          return ProcessingResult.Failed;
        }

        // The children are copied into a list so that recycling during the loops does not change
        // what is being iterated. Walking backward lets RemoveAt(i) drop an entry without shifting
        // entries not yet visited.
        var profiles = new List<Item>();
        Array.ForEach(dbRoot.Children.ToArray(), item => profiles.Add(item));
        for (var i = profiles.Count - 1; i >= 0; i--)
        {
          var profileItem = profiles[i];
          // A profile listed in any source dump is merged into the core item with the same ID
          // instead of being copied. It is removed from the list so the copy loop skips it.
          if (Array.Exists(SourceDumps, dump => dump.ItemPresent(profileItem)))
          {
            _output.Info("Moving changes from '{0}' profile".FormatWith(profileItem.Name));
            profiles.RemoveAt(i);

            if (!TargetDump.ItemPresent(profileItem))
            {
              _output.Error("Cannot find profile by id '{0}' in 'core' item dump".FormatWith(profileItem.ID), null);
              return ProcessingResult.Failed;
            }

            var correspondingCoreItem = coreDatabase.GetItem(profileItem.ID);
            if (correspondingCoreItem == null)
            {
              _output.Error("Cannot find profile by id '{0}' in 'core' database".FormatWith(profileItem.ID), null);
              return ProcessingResult.Failed;
            }

            var merger = new TreeMerger(MergeMode.ID, SourceDumps, TargetDump);
            merger.FieldsToIgnore.AddRange(FieldsToIgnore);
            merger.ApplyChanges(profileItem, correspondingCoreItem);
            LogMergingMessages(profileItem.Name, merger);

            // A merged profile is recycled only when the merge had no collisions or errors.
            // Otherwise it stays in the database, which keeps its root from being deleted. A
            // failed recycle fails the whole run.
            var hasConflicts = (merger.Collisions.Count + merger.Errors.Count) > 0;

            if (!hasConflicts && !RecycleItem(profileItem))
            {
              return ProcessingResult.Failed;
            }
          }
        }

        // The profiles left here are those not listed in any source dump.
        foreach (var profileItem in profiles)
        {
          FixFieldsValues(profileItem);

          if (_cuteEditorProfiles.Contains(profileItem.Name))
          {
            _output.Info("Profile '", false);
            _output.Info(profileItem.Name, false, true);
            _output.Info("' was skipped as CuteEditor profile");

            RecycleItem(profileItem);

            continue;
          }

          // If core already has a profile with this name, the database profile is left in place.
          var existingProfile = coreRoot.Children[profileItem.Name];
          if (existingProfile != null)
          {
            _output.Info("Profile '", false);
            _output.Info(profileItem.Name, false, true);
            _output.Info("' already exists. Skipped.");
            continue;
          }

          try
          {
            _output.Info("Copying '", false);
            _output.Info(profileItem.Name, false, true);
            _output.Info("' profile. ", false);

            // A core item with this ID is tolerated only if it is a child of core's profiles root.
            // Any other holder throws into the catch below, which reports the error and leaves the
            // profile in the database.
            var potentialConflictingItemID = profileItem.ID;
            var conflictingItem = coreDatabase.GetItem(potentialConflictingItemID);
            if (conflictingItem != null)
            {
              if (coreRoot.Children[potentialConflictingItemID] == null)
              {
                throw new Exception(
                  "Failed to copy a profile. Item with the same ID already exists, and the item isn't a profile");
              }
              else
              {
                _output.Info("Profile with the same ID already exists. Skipped.");
                continue;
              }
            }

            var profileCopy = ItemUtil.CopyItem(profileItem, coreRoot, true, true);
            if (profileCopy.Children[WebEditButtonsFolderName] == null)
            {
              webEditButtons.CopyTo(profileCopy, WebEditButtonsFolderName);
            }

            _output.Info(string.Empty);
          }
          catch (Exception ex)
          {
            _output.Error(
              "Failed to copy an Html Editor profile. Profile name is '{0}'".FormatWith(profileItem.Name), ex);
            continue;
          }

          // This is reached only after a successful copy, so a profile leaves the database only
          // once core holds it.
          RecycleItem(profileItem);
        }

        // The root is recycled only when every profile has been merged cleanly, copied or
        // recycled.
        if (dbRoot.Children.Count == 0)
        {
          _output.Info("Deleting profiles root from the '{0}' database.".FormatWith(database.Name));
          RecycleItem(dbRoot);
        }
      }

      return ProcessingResult.Successed;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Events are disabled while recycling. Any exception is reported and turned into false.
    /// </summary>
    private bool RecycleItem(Item item)
    {
      try
      {
        using (new EventDisabler())
        {
          item.Recycle();
        }
      }
      catch (Exception e)
      {
        _output.Error("Failed to recycle item '{0}'.".FormatWith(item.Paths.FullPath), e);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Includes only the non-empty lists, each under its own heading, and writes to the Sitecore
    /// log only when at least one list has entries.
    /// </summary>
    private void LogMergingMessages(string profileName, TreeMerger merger)
    {
      var sb = new StringBuilder();

      if (merger.Changes.Count > 0)
      {
        sb.AppendLine("Changes:");
        merger.Changes.ForEach(change => sb.AppendLine(change));
      }

      if (merger.Collisions.Count > 0)
      {
        sb.AppendLine("Collisions:");
        merger.Collisions.ForEach(collision => sb.AppendLine(collision));
      }

      if (merger.Errors.Count > 0)
      {
        sb.AppendLine("Errors:");
        merger.Errors.ForEach(error => sb.AppendLine(error));
      }

      if (sb.Length > 0)
      {
        Log.Info("Profile '{0}' has been merged".FormatWith(profileName), this);
        Log.Info(sb.ToString(), this);
      }
    }

    #endregion
    
    #region Fields

    /// <summary>
    /// The same path finds the profiles root in both databases.
    /// </summary>
    internal static readonly string ProfilesBasePath = "/sitecore/system/Settings/Html Editor Profiles/";

    private static readonly string WebEditButtonsPath = "Rich Text Default/WebEdit Buttons";
    private static readonly string WebEditButtonsFolderName = "WebEdit Buttons";

    /// <summary>
    /// Profiles with these names are recycled rather than copied.
    /// </summary>
    private static readonly List<string> _cuteEditorProfiles = new List<string> { "Default", "Full" };

    /// <summary>
    /// These field IDs are left out of TreeMerger's field comparison for every merged profile.
    /// </summary>
    internal static readonly List<ID> FieldsToIgnore = new List<ID>
        {
          new ID("{25BED78C-4957-4165-998A-CA1B52F67497}"),
          new ID("{5DD74568-4D4B-44C1-B513-0AF5F4CDA34F}"),
          new ID("{D9CF14B1-FA16-4BA6-9288-E8A174D4D522}"),
          new ID("{BADD9CF9-53E0-4D0C-BCC0-2D784C282F6A}"),
          new ID("{8CDC337E-A112-42FB-BBB4-4143751E123F}"),
          new ID("{6917D2D9-3F44-49FB-9319-0EB7D900D8DC}"),
          new ID("{1172F251-DAD4-4EFB-A329-0C63500E4F1E}"),
          new ID("{BA3F86A2-4A1C-4D78-B63D-91C2779C1B5E}"),
          new ID("{C8F93AFE-BFD4-4E8F-9C61-152559854661}"),
          new ID("{001DD393-96C5-490B-924A-B0F25CD9EFD8}")
        };

    #endregion

    /// <summary>
    /// Each dump file is parsed at most once while Context.Items keeps the result. The order of the
    /// two source dumps does not matter, because every use asks only whether any or all of them
    /// match.
    /// </summary>
    private static ItemDump[] SourceDumps
    {
      get 
      {
        const string key = "HtmlProfilesProcessor.SourceDumps";

        if (Context.Items[key] == null)
        {
          var expectedSourceValues = new[]
                                     {
                                       new ItemDump("MasterHtmlProfiles"), 
                                       new ItemDump("CoreHtmlProfiles")
                                     };
          Context.Items.Add(key, expectedSourceValues);
        }

        return (ItemDump[])Context.Items[key];
      }
    }

    /// <summary>
    /// Built and cached the same way as SourceDumps.
    /// </summary>
    private static ItemDump TargetDump
    {
      get
      {
        const string key = "HtmlProfilesProcessor.ExpectedTargetValues";
        if (Context.Items[key] == null)
        {
          Context.Items.Add(key, new ItemDump("NewHtmlProfiles"));
        }

        return (ItemDump) Context.Items[key];
      }
    }

    /// <summary>
    /// Applied recursively to the profile and all its descendants, saving each edit immediately. A
    /// Click value of "SitecoreSpellcheck" becomes "SpellCheck". An icon path whose only slash is
    /// the leading one, such as "/bold.gif", gets the skin buttons folder prefixed, giving
    /// ".../Monochrome/Buttons/bold.gif". Empty icons and deeper paths are left untouched.
    /// </summary>
    private void FixFieldsValues(Item item)
    {
      if (item["Click"] == "SitecoreSpellcheck")
      {
        item.Editing.BeginEdit();
        item.RuntimeSettings.ReadOnlyStatistics = true;
        item.Fields["Click"].Value = "SpellCheck";
        item.Editing.EndEdit();
      }

      var icon = item[FieldIDs.Icon];
      if (icon.StartsWith("/") && icon.LastIndexOf("/") == 0)
      {
        item.Editing.BeginEdit();
        item.RuntimeSettings.ReadOnlyStatistics = true;
        item.Fields[FieldIDs.Icon].Value =
          "/sitecore/shell/RadControls/Editor/Skins/Monochrome/Buttons" + icon;
        item.Editing.EndEdit();
      }

      foreach (Item child in item.Children)
      {
        FixFieldsValues(child);
      }
    }
  }
}
