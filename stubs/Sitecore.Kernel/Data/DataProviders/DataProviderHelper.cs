// Stand-in for the CMS host's Sitecore.Data.DataProviders.DataProviderHelper: what a data provider asks of its database
// (templates, which stored fields a version shows) and how its SQL writes an ID.
using System;
using Sitecore.Data.Templates;
using Sitecore.Globalization;

namespace Sitecore.Data.DataProviders
{
  public class DataProviderHelper
  {
    private readonly DataProvider owner;

    public DataProviderHelper(DataProvider owner)
    {
      this.owner = owner;
    }

    // The template as the owner's GetTemplates builds it.
    public Template GetTemplate(ID templateID, CallContext context)
    {
      TemplateCollection templates = owner.GetTemplates(context);
      return templates == null ? null : templates[templateID];
    }

    // Whether a value stored for fieldID in language/version shows in the version asked for: a shared field's in every
    // version, an unversioned field's in every version of its language, any other only in its own version.
    public bool IncludeField(ID fieldID, Language language, Version version, Template template, VersionUri versionUri)
    {
      TemplateField field = template == null ? null : Array.Find(template.GetFields(true), f => f.ID == fieldID);
      if (field != null && field.IsShared)
      {
        return true;
      }
      if (!language.Equals(versionUri.Language))
      {
        return false;
      }
      return (field != null && field.IsUnversioned) || version.Equals(versionUri.Version);
    }

    // An ID as an SQL literal: '<guid>', as the IDs of the item tables are kept.
    public string FormatID(ID id)
    {
      return "'" + id.Guid.ToString("D") + "'";
    }

    public string FormatID(string id)
    {
      return FormatID(ID.Parse(id));
    }
  }
}
