/*
 * Runs the upgrade post-steps in a fixed order, after switching the context site to "intranet".
 * The steps are two template field type remappings, the slideshow media conversion, removal of one
 * role from another, and renaming of portal property keys. Each step gets or builds its own
 * inputs; nothing is passed between steps.
 */
using Sitecore.Configuration;
using Sitecore.Intranet;


namespace UPT_poststeps
{
  using System.Collections;
  using Sitecore.Intranet.Settings;
  using Sitecore.Intranet.Utils;
	internal class PoststepsRunner
	{
		public void RunPostStep()
		{
      Sitecore.Context.Site = Factory.GetSite("intranet");

			DoRunObsoleteFieldTypeChange();
			DoRunSIPFieldTypesUpdating();
			DoRunSlideshowUpgrade();
			DoRunSIPSecurityChanges();
			DoRunPortalPropertiesMover();
			
		}

		private void DoRunSlideshowUpgrade()
		{
			string contentStartPath = IntranetUtil.CurrentIntranetSite.ContentStartPath;
			// Slideshows are searched for only among descendants of the site's content start item.
			Sitecore.Data.Items.Item root = IntranetSettings.SiteDatabase.Items[contentStartPath];
			SlideshowUpgrade.Run(root);
		}

		private void DoRunObsoleteFieldTypeChange()
		{
			// Keys are matched exactly against the stored Type value, since a default Hashtable is
			// case-sensitive; values are the new type names written in their place.
			Hashtable typesForChange = new Hashtable();
			typesForChange.Add("html", "Rich Text");
			typesForChange.Add("link", "General Link");
			typesForChange.Add("lookup", "Droplink");
			typesForChange.Add("memo", "Multi-Line Text");
			typesForChange.Add("reference", "Droptree");
			typesForChange.Add("text", "Single-Line Text");
			typesForChange.Add("tree", "Droptree");
			typesForChange.Add("tree list", "Treelist");
			typesForChange.Add("valuelookup", "Droplist");

			var rootItem = IntranetSettings.SiteDatabase.GetRootItem();
			// Only templates under Intranet are scanned for these generic types.
			var templatesRoot = rootItem.Axes.SelectSingleItem("/sitecore/Templates/Intranet");
			SIPFieldTypesUpgrade.Run(templatesRoot, typesForChange);
		}

		private void DoRunSIPFieldTypesUpdating()
		{
			Hashtable typesForChange = new Hashtable();
			typesForChange.Add("activity type", "Activity Type");
			typesForChange.Add("authorlookup", "Author");
			typesForChange.Add("languagelookup", "Language");
			typesForChange.Add("location", "Location");
			typesForChange.Add("refersto", "Refers To");
			typesForChange.Add("Target groups", "Target Groups");

			var rootItem = IntranetSettings.SiteDatabase.GetRootItem();
			// Scans the whole templates tree, so "Target groups" is rewritten wherever that exact
			// casing appears.
			var templatesRoot = rootItem.Axes.SelectSingleItem("/sitecore/Templates");
			SIPFieldTypesUpgrade.Run(templatesRoot, typesForChange);
		}

		private void DoRunSIPSecurityChanges()
		{
			FixClientPEOnlyRole.Run();
		}

		private void DoRunPortalPropertiesMover()
		{
			PortalPropertiesMover.Run();
		}
	}
}
