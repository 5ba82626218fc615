using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Xml;
using HtmlAgilityPack;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.IO;
using Sitecore.Resources.Media;
using Sitecore.SecurityModel;
using Sitecore.Sites;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Helpers;
using Sitecore.V6DBConversion.Providers;
using Sitecore.Xml;
using System.Collections.Generic;

namespace Sitecore.V6DBConversion.Processors
{
  public class MediaLinksConversionProcessor
  {
    private static IOutput _output;
    private Database _currentDatabase;
    private bool _processingArchive;
    private int _htmlFieldsSkipped;
    private int _htmlFieldsUpdated;
    private int _linkFieldsSkipped;
    private int _linkFieldsUpdated;

    public MediaLinksConversionProcessor(IOutput output)
    {
      _output = output;
    }

    public ProcessingResult Process(Database database)
    {
      _htmlFieldsSkipped = 0;
      _htmlFieldsUpdated = 0;
      _linkFieldsSkipped = 0;
      _linkFieldsUpdated = 0;
      _currentDatabase = database;
      using (new KeepAliveTimer(_output))
      {
        var provider = ProviderFactory.GetProvider(database);
        _output.Info("Starting conversion of HTML fields");
        provider.UpdateFieldValues(UpdateHtmlField, true, "Html");
        _output.Info("Finished conversion of HTML fields");
        _output.Info("Starting conversion of Link fields");
        provider.UpdateFieldValues(UpdateLinkField, true, "Link");
        _output.Info("Finished conversion of Link fields");
        _output.Info("Starting conversion of Image fields");
        provider.UpdateFieldValues(UpdateImageLinkField, true, "Image");
        _output.Info("Finished conversion of Image fields");
      }
      _output.Info("Html fields updated: " + _htmlFieldsUpdated);
      _output.Info("Html fields skipped: " + _htmlFieldsSkipped + " (not updated because the fields do not reference any media items)");
      _output.Info("Link fields updated: " + _linkFieldsUpdated);
      _output.Info("Link fields skipped: " + _linkFieldsSkipped + " (not updated because the fields do not reference any media items)");

      return ProcessingResult.Successed;
    }

    /// <summary>
    /// Dispatches html field's handling to a proper updating method.
    /// </summary>
    /// <param name="value">A value of the field.</param>
    /// <param name="changed">
    /// <b>True</b> in case some values were updated within the original field value and the field's new value should be updated.
    /// <b>False</b> in case a result of this method should be discarded.
    /// </param>
    /// <param name="logArchived">Set to <c>true</c> in order to ignore corrupted media links in archived items (common for EXM).</param>
    /// <returns>A modified value of the field.</returns>
    public string UpdateHtmlField(string value, out bool changed, bool logArchived)
    {
      if (logArchived)
      {
        _processingArchive = true;
      }
      HtmlDocument htmlDocument = new HtmlDocument();
      try
      {
        htmlDocument.LoadHtml(value);
        bool atLeastOneNodeUpdated = false;
        HtmlNodeCollection collection = htmlDocument.DocumentNode.SelectNodes("//a[@href!='']");
        if (collection != null && collection.Count > 0)
        {
          foreach (HtmlNode node in collection)
          {
            atLeastOneNodeUpdated = UpdateHtmlNode(node, "href") || atLeastOneNodeUpdated;
          }
        }
        collection = htmlDocument.DocumentNode.SelectNodes("//img[@src!='']");
        if (collection != null && collection.Count > 0)
        {
          foreach (HtmlNode node in collection)
          {
            atLeastOneNodeUpdated = UpdateHtmlNode(node, "src") || atLeastOneNodeUpdated;
          }
        }
        if (atLeastOneNodeUpdated)
        {
          _htmlFieldsUpdated++;
          StringBuilder builder = new StringBuilder();
          using (var writer = new StringWriter(builder))
            htmlDocument.Save(writer);
          changed = true;
          return builder.ToString();
        }
        _htmlFieldsSkipped++;
        changed = false;
        return value;
      }
      catch (Exception ex)
      {
        // Do not log unresolved item content errors (or any other archived item errors).
        if (!_processingArchive)
        {
          _output.Error("Error while converting an html field value.", ex);
          Log.Error("Error updating an html field. Inner value is '{0}'".FormatWith(value), typeof(MediaLinksConversionProcessor));
        }
        changed = false;
        return value;
      }
      finally
      {
        _processingArchive = false;
      }
    }

    public bool UpdateHtmlNode(HtmlNode node, string attributeName)
    {
      var attributeValue = node.Attributes[attributeName].Value;
      bool processedMedia;
      var linkUpdated =
        MediaManager.IsMediaUrl(attributeValue)
          ? UpdateMediaLink(attributeValue, out processedMedia)
          : UpdateItemLink(attributeValue, out processedMedia);
      if (linkUpdated != attributeValue)
      {
        node.Attributes[attributeName].Value = linkUpdated;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Updates a xml value of "Link" field database field type.
    /// </summary>
    /// <param name="value">A field value.</param>
    /// <param name="changed">
    /// <b>True</b> in case some values were updated within the original field value and the field's new value should be updated.
    /// <b>False</b> in case a result of this method should be discarded.
    /// </param>
    /// <returns>A modified value of the field.</returns>
    private string UpdateItemLink(string value, out bool changed)
    {
      changed = false;
      if (string.IsNullOrEmpty(value))
      {
        return value;
      }
      string itemPath = value;
      if (itemPath.Contains(".aspx"))
      {
        itemPath = itemPath.Remove(itemPath.IndexOf(".aspx"));
      }
      itemPath = itemPath.Replace("%20", " ");
      SiteContext site = SiteContext.GetSite("shell");
      if (!itemPath.Contains(site.ContentStartPath))
      {
        // the hyperlink contains the relative path to the landing page item 
        itemPath = FileUtil.MakePath(site.ContentStartPath, itemPath, '/');
      }

      // Find the item in 5.1 master
      var item = ResolvePath(itemPath);
      if (item != null)
      {
        changed = true;
        return Sitecore.Links.LinkManager.GetDynamicUrl(item);
      }
      return value;
    }

    private Item ResolvePath(string itemPath)
    {
      using (new SecurityDisabler())
      {
        var itemId = ItemManager.ResolvePath(itemPath, _currentDatabase);
        if (!ID.IsNullOrEmpty(itemId))
        {
          return _currentDatabase.GetItem(itemId, Context.Language, Data.Version.Latest);
        }
      }
      return null;
    }

    /// <summary>
    /// Replace the media path in a media link by the media item's short ID
    /// </summary>
    public string UpdateMediaLink(string value, out bool changed)
    {
      var indexMediaStart = value.IndexOf("~/media/");

      //Retrieve the guid or mediapath
      var mediaIDPath = StringUtil.Divide(StringUtil.Mid(value, indexMediaStart + "~/media/".Length), '.', true)[0];

      string updatedMediaLink;

      if (ShortID.IsShortID(mediaIDPath))
      {
        // check if this a rich text image which is not in the medialibrary, but has an explicit set database
        if (value.IndexOf("&db=", StringComparison.OrdinalIgnoreCase) < 0 && value.IndexOf("?db=", StringComparison.OrdinalIgnoreCase) < 0)
        {
          changed = false;
          return value;
        }

        updatedMediaLink = value.Substring(0, value.IndexOf("?"));
      }
      else
      {
        // Query string is encoded for http code pages
        var mediapath = "/sitecore/media library/" + Globals.Server.UrlDecode(mediaIDPath);
        // resolve item
        var mediaItem = ResolvePath(mediapath) ?? ResolvePath("/" + mediaIDPath);
        // check if item was found, if not: do not replace it
        if (mediaItem == null)
        {
          if (!_processingArchive)
          {
            _output.Warn("Failed to find a media item by path '{0}'".FormatWith(mediaIDPath));
          }
          changed = false;
          return value;
        }

        updatedMediaLink = value.Substring(0, indexMediaStart) + "~/media/" + mediaItem.ID.ToShortID() + ".ashx";
      }

      int indexesQueryStringStart = value.IndexOf("?");
      if (indexesQueryStringStart > 0)
      {
        string queryString = "&" + value.Substring(indexesQueryStringStart + 1);
        if (queryString.IndexOf("&db=", StringComparison.OrdinalIgnoreCase) >= 0)
        {
          // rearrange query string to remove the db attribute
          var tokens = queryString.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
          List<string> tokensToAdd = new List<string>();
          foreach (var token in tokens)
          {
            if (!token.StartsWith("db=", true))
              tokensToAdd.Add(token);
          }
          if (tokensToAdd.Count > 0)
            updatedMediaLink = updatedMediaLink + "?" + string.Join("&", tokensToAdd.ToArray());
        }
        else
          updatedMediaLink += value.Substring(indexesQueryStringStart);
      }

      changed = true;
      return updatedMediaLink;
    }

    private string UpdateLinkField(string value, out bool changed, bool logArchived)
    {
      return UpdateXmlField(value, "url", "link", out changed, logArchived);
    }

    private string UpdateImageLinkField(string value, out bool changed, bool logArchived)
    {
      return UpdateXmlField(value, "src", "image", out changed, logArchived);
    }

    /// <summary>
    /// Updates a xml value of either Link or Image field database field type.
    /// </summary>
    /// <param name="value">A value of the field.</param>
    /// <param name="attributeName">The name of a node attribute to be updated.</param>
    /// <param name="fieldType">A kind of the processing field; used in error/warning messages only.</param>
    /// <param name="changed">
    /// <b>True</b> in case the value was updated within the original field value and the field's new value should be updated.
    /// <b>False</b> in case a result of this method should be discarded.
    /// </param>
    /// <param name="logArchived">Set to <c>true</c> in order to ignore corrupted media links in archived items (common for EXM).</param>
    /// <returns>A modified value of the field.</returns>
    /// <remarks>Linked items could be both: media items and regular items.</remarks>
    private string UpdateXmlField(string value, string attributeName, string fieldType, out bool changed, bool logArchived)
    {
      if (value.IsNullOrEmpty())
      {
        changed = false;
        return value;
      }
      try
      {
        XmlDocument document = new XmlDocument();
        try
        {
          document.LoadXml(value);
        }
        catch (Exception)
        {
          changed = false;
          return value;
        }
        if (document.HasChildNodes)
        {
          XmlNode node = document.ChildNodes[0];
          XmlAttribute attribute = node.Attributes[attributeName];
          if (attribute != null)
          {
            string attributeValue = attribute.Value;
            if (logArchived)
            {
              _processingArchive = true;
            }
            var updatedValue = MediaManager.IsMediaUrl(attributeValue) 
              ? UpdateMediaLink(attributeValue, out changed) 
              : UpdateItemLink(attributeValue, out changed);

            _processingArchive = false;
            if (changed)
            {
              attribute.Value = updatedValue;
              string xmlString = document.ChildNodes[0].OuterXml;
              Sitecore.Diagnostics.Assert.IsNotNull(xmlString, "OuterXml shouldn't be null");
              _linkFieldsUpdated++;
              return xmlString;
            }
          }
        }
      }
      catch (Exception exception)
      {
        var message = "Error while updating a field, type is '{0}'. Inner value is '{1}'".FormatWith(fieldType, value);
        _output.Error(message, exception);
      }
      _linkFieldsSkipped++;
      changed = false;
      return value;
    }
  }
}
