namespace UPT_poststeps
{
  using System.Collections.Generic;
  using Sitecore.Exceptions;
  using Sitecore.Intranet.DataItems;
  using Sitecore.Intranet.Utils;
  using Sitecore.SecurityModel;
  using Sitecore.Intranet;
  using Sitecore.Data.Items;
  using Sitecore.Globalization;
  using Sitecore.Data.Fields;
  using Sitecore.Data;
  using Sitecore.Intranet.Settings;
  using Sitecore.Diagnostics;
  using System;

  /// <summary>
	/// Converts slideshows, created by intranet versions prior 4.5 to the new representation
	/// This class deals only with the data, saved in the item properties, everything else should be 
	/// done by the standart upgrade.
	/// Specificly, following operations should be performed BEFORE running this class:
	/// - updating the SlideShow branch, especially the Control fields
	/// - updating the control placeholders for the slideshow templates
	/// - renaming fields and templates - should be done by the upgrade
	/// As Items are moved outside the branches, old media root can not be used. MediaRoot field of the Intranet.SlideShow
	/// should be provided correctly by updating the template.
	/// </summary>
	public class SlideshowUpgrade
	{
    #region Constants

    private const string fldMaxWidthID = "{71D1898B-CDB3-4EEA-B4F9-C5977D1CB44A}";
    private const string fldMaxHeightID = "{FC30ADEC-8CF1-4E4D-95CC-C33DBFF6B9AB}";
    private const string fldDurationID = "{D4009B3E-EF70-4627-9BD7-0D4C463543F0}";

    #endregion

    /// <summary>
    /// Converts all slideshow items under root item
    /// </summary>
    /// <param name="root"></param>
    public static void Run(Item root)
		{
			Logger.Info("Slideshow upgrade process started");
			root.Database.Engines.TemplateEngine.Reset();
			bool cleanUpOldRootNeeded = true;

			// should suppress security issues as all slideshows should be moved,
			// sometimes (with not proper access rights) it can stops the upgrade
			using (new SecurityDisabler())
			{
				foreach (var slideshow in GetSlideShows(root))
				{
					if (!ConvertSlideshow(slideshow))
					{
						cleanUpOldRootNeeded = false;
					}
				}

				// if root folder for media is empty it should be deleted
				CleanUpOldRoot(cleanUpOldRootNeeded);

				// update slideshow default settings to new values
				UpdateSlideshowSettings();	
			}
		}


    /// <summary>
    /// Update settings which used to create new instance of the slideshow control
    /// </summary>
    protected static void UpdateSlideshowSettings()
    {
      try
      {
        Logger.Info("Starting update of slideshow settings...");

        var masterItemPath = "/sitecore/templates/Branches/Intranet/Intranet.Slideshow";
        var db = IntranetSettings.SiteDatabase;
        Item masterItem = db.GetItem(masterItemPath, Language.Any);
        Item templateItem = db.GetItem(IntranetTemplateIDs.SlideShow, Language.Any);

        // first, scan for master item based on Intranet.Slideshow template
        if (masterItem != null)
        {
          ProcessBranchSlideshowSettings(masterItem);
        }
        else
        {
          Logger.Error(string.Format("Can't find '{0}' branch item while updating Slideshow settings", masterItemPath));
        }

        // then, process the template itself
        if (templateItem != null)
        {
          ProcessTemplateSlideshowSettings(templateItem);
        }
        else
        {
          Logger.Error(string.Format("Can't find 'Intranet.Slideshow' template item (ID:'{0}') while updating Slideshow settings", IntranetTemplateIDs.SlideShow));
        }

        Logger.Info("Finished update of slideshow settings");
      }
      catch (Exception ex)
      {
        Logger.Error("Can't update slideshow settings", ex);
      }
    }

    /// <summary>
    /// Process branch 'Intranet.Slideshow' item. This item contains a slideshow with
    /// default values set. 
    /// </summary>
    /// <param name="branchItem">'Intranet.Slideshow' item</param>
    protected static void ProcessBranchSlideshowSettings(Item branchItem)
    {
      Assert.IsNotNull(branchItem, "branchItem");

      bool suceeded = false;
      foreach (Item innerItem in branchItem.Children)
      {
        //find all items, based on the Intranet.Slideshow template, block or not processing if smth wrong...
        if (innerItem.TemplateID == IntranetTemplateIDs.SlideShow)
        {
          ProcessBranchSlideshowSettingsField(innerItem, fldMaxWidthID, "400");
          ProcessBranchSlideshowSettingsField(innerItem, fldMaxHeightID, "350");
          ProcessBranchSlideshowSettingsField(innerItem, fldDurationID, "3");

          suceeded = true;

          // processed the first item based on intranet-slideshow template
          break;
        }
      }

      if (!suceeded)
      {
        Logger.Error(string.Format("Can't find any master based on the 'Intranet.Slideshow' template (ID: '{0}') under the '{1}' branch item.", 
          IntranetTemplateIDs.SlideShow, branchItem.Paths.FullPath));
      }
    }

    /// <summary>
    /// Process a slideshow field inside 'IntranetTemplateIDs.SlideShow' item. 
    /// </summary>
    /// <param name="masterItem">An item based on the IntranetTemplateIDs.SlideShow template</param>
    /// <param name="fieldID">The field ID. E.g., fldMaxWidthID</param>
    /// <param name="supposedVal">The supposed value of field</param>
    protected static void ProcessBranchSlideshowSettingsField(Item masterItem, string fieldID, string supposedVal)
    {
      // start editing master item to reset one of its fields
      EditContext branchItemEc = new EditContext(masterItem);
      try
      {
        // reset the field value to restore its default (which is set in the template)
        Field fldObj = masterItem.Fields[fieldID];
        if (fldObj != null)
        {
          Logger.Info(string.Format("Processing field (field ID : '{0}'), branch item: '{1}'. The field should be reseted if its current value is '{2}' ...",
            fieldID, masterItem.Paths.FullPath, supposedVal));

          string fldVal = fldObj.GetValue(false, false);

          // if node doesn't have the field at all, it's ok coz node has it through the template
          if (fldVal == supposedVal)
          {
            fldObj.Reset();
            Logger.Info("Done");
          }
          else
          {
            Logger.Info(string.Format("Skipped. Reason: current value is '{0}' but expected {1}", fldVal, supposedVal));
          }
        }
        else
        {
          Logger.Error(string.Format("Can't find field (field ID : '{0}') in the '{1}' item", fieldID, masterItem.Paths.FullPath));
        }
      }
      finally
      {
        // stop editing branch item
        if (branchItemEc != null)
          branchItemEc.Dispose();
      }
    }


    /// <summary>
    /// Process the 'Intranet.Slideshow' template.
    /// </summary>
    /// <param name="templateItem"></param>
    protected static void ProcessTemplateSlideshowSettings(Item templateItem)
    {
      bool suceeded = false;

      // get standard values for the 'Intranet.Slideshow' template
      TemplateItem templObj = new TemplateItem(templateItem);
      Item stdVal = templObj.StandardValues;
      if (stdVal != null)
      {
        ProcessTemplateSlideshowSettingsField(stdVal, fldMaxWidthID, "500", "490");

        suceeded = true;
      }

      if (!suceeded)
      {
        Logger.Error(string.Format("Can't find standard values item for the 'Intranet.Slideshow' template (ID: '{0}')",
          IntranetTemplateIDs.SlideShow));
      }
    }

    /// <summary>
    /// Process a standard values item of the 'Intranet.Slideshow' template. 
    /// </summary>
    /// <param name="stdValItem"></param>
    /// <param name="fieldID"></param>
    /// <param name="supposedVal"></param>
    /// <param name="newVal"></param>
    protected static void ProcessTemplateSlideshowSettingsField(Item stdValItem, string fieldID, string supposedVal, string newVal)
    {
      EditContext stdValItemEc = new EditContext(stdValItem);
      try
      {
        // set the new field value
        Field fldObj = stdValItem.Fields[fieldID];
        if (fldObj != null)
        {
          Logger.Info(string.Format("Processing field (field ID : '{0}'), std.val. item: '{1}'. Field value should be changed to '{2}' if its current value is '{3}' ...",
            fieldID, stdValItem.Paths.FullPath, newVal, supposedVal));

          string fldVal = fldObj.GetValue(false, false);

          // if node has the field with value 'supposedVal'
          if (fldVal == supposedVal)
          {
            fldObj.Value = newVal;
            Logger.Info("Done");
          }
          else
          {
            Logger.Info(string.Format("Skipped. Reason: current value is '{0}' but expected {1}", fldVal, supposedVal));
          }
        }
        else
        {
          Logger.Error(string.Format("Can't find field (field ID : '{0}') in the '{1}' item", fieldID, stdValItem.Paths.FullPath));
        }
      }
      finally
      {
        // stop editing standard value item
        if (stdValItemEc != null)
          stdValItemEc.Dispose();
      }
    }

    /// <summary>
    /// Gets slideshow items.
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
    protected static IEnumerable<SlideshowItem> GetSlideShows(Item root)
		{
			IList<ItemDefinition> all =
				SearchUtil.GetDescendants(root, IntranetTemplateIDs.SlideShow);
			foreach (Item slideshow in SearchUtil.GetItems(all))
      {
        yield return new SlideshowItem(slideshow);
      }
		}
        

		/// <summary>
		/// Converts one slideshow
		/// </summary>
		/// <param name="slideshow"></param>
		/// <returns></returns>
		protected static bool ConvertSlideshow(SlideshowItem slideshow)
		{
			try
			{
				Item intranetFolder = 
					IntranetSettings.SiteDatabase.GetItem("{A5DD97C0-974C-4AE8-9479-816EABEAAE06}");

				Logger.Info(" ********* Process "+slideshow.InnerItem.Paths.Path+" slideshow");
				//Get old place for slideshow images
				Item oldMediaFolder = slideshow.InnerItem.Children["slideshow"];
				if(oldMediaFolder == null)
				{
					Logger.Info("It seems that this slideshow has been updated already");
					return true;
				}
				foreach (Item imageObj in oldMediaFolder.Children)
				{
					//Check if it is not empty
					if (((BaseItem)imageObj)["MediaImage"] != "")
					{
						ID mediaid = ((ImageField)((BaseItem)imageObj).Fields["MediaImage"]).MediaID;
						Item image = imageObj.Database.Items[mediaid];
						if(image != null)
						{
							if(intranetFolder != null && intranetFolder.Axes.IsAncestorOf(image))
							{
								Logger.LogMoveItem(image.Paths.Path, slideshow.MediaRoot.Paths.Path, image);
								image.MoveTo(slideshow.MediaRoot);
							}
							else
							{
								Logger.LogCopyItem(image.Paths.Path, slideshow.MediaRoot.Paths.Path+"/"+image.Name, image);
								image.CopyTo(slideshow.MediaRoot, image.Name);
							}		
						}	
					}
					//mark old src-media images for deletion (even if there is not image inside field)
					imageObj.Recycle();
				}
				//delete original folder, if it is empty
				if(oldMediaFolder.Children.Count == 0)
				{
					Logger.LogDelete("Slideshow root", oldMediaFolder.Paths.Path);
					oldMediaFolder.Recycle();
				}else {
				   Logger.Error("Slideshow root can't be deleted as it's not empty");
				}
				return true;
			}
			catch (Exception ex)
			{
				Logger.Error("Can't convert slideshow "+slideshow.InnerItem.Paths.Path, ex);
				return false;
			}
		}
		/// <summary>
		/// Delete the root item, if it has no children
		/// </summary>
		/// <param name="force">Want to force deletion - even if it has non processed children</param>
		/// <returns></returns>
		protected static bool CleanUpOldRoot(bool force)
		{
			//Old root node deleteion
			ID oldMediaId = ID.Parse("{A5DD97C0-974C-4AE8-9479-816EABEAAE06}");
			Item oldMedia =
				IntranetSettings.SiteDatabase.Items[oldMediaId];
			if(oldMedia == null)
			{
				// old root not exists - it was deleted or not created
				return true;
			}
			bool empty = true;//is child tree empty
			Logger.Info("Slideshow root cleanup");
			foreach (Item subMedia in oldMedia.Children)
			{
				if(subMedia.Children.Count > 0)
				{
					empty = false;
					string msg = string.Format("Folder {0} is not empty. ", subMedia.Name);
					if (force) 
						msg =msg+ "Due to force mode it will be deleted.";
					else
						msg = msg+"Slideshow root will not be deleted.";
					Logger.Info(msg); 
				}
				else {
					Logger.LogDelete("Slideshow media folder", subMedia.Paths.Path);
					subMedia.Recycle();
				}

			}
			if (empty||force)
			{
				Logger.LogDelete("Old root for slideshow images", oldMedia.Paths.Path);
				oldMedia.Recycle();
				return true;
			}
			return false;
		}
	}
}
