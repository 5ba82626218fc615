// Stand-in for the CMS host's Sitecore.Security.UserProfile: a user's profile values, read and saved through the
// profile provider the site configures (System.Web.Profile.ProfileManager.Provider). A value set by a name that is not
// one of the properties below is a custom property: custom properties are kept in SerializedData (a
// NameValueCollection), stored as one text "name=value&...".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Profile;

namespace Sitecore.Security
{
  public class UserProfile
  {
    private static readonly string[] Names = { "LegacyPassword", "IsAdministrator", "ClientLanguage", "ContentLanguage", "FullName", "Portrait",
      "RegionalIsoCode", "StartUrl", "Email", "ProfileItemId", "SerializedData" };

    private readonly Dictionary<string, string> values = new Dictionary<string, string>();
    private string userName;
    private bool isAuthenticated;

    /// <summary>
    /// This indexer only sets values here; the CMS host's UserProfile also reads a property by name
    /// through it.
    /// </summary>
    public string this[string name]
    {
      set
      {
        if (Array.IndexOf(Names, name) >= 0)
        {
          values[name] = value;
          return;
        }
        NameValueCollection custom = SerializedData as NameValueCollection;
        if (custom == null)
        {
          SerializedData = custom = new NameValueCollection();
        }
        custom[name] = value;
      }
    }

    public object SerializedData { get; set; }

    public string LegacyPassword
    {
      set { values["LegacyPassword"] = value; }
    }

    public bool IsAdministrator
    {
      set { values["IsAdministrator"] = value.ToString(); }
    }

    public string ClientLanguage
    {
      set { values["ClientLanguage"] = value; }
    }

    public string ContentLanguage
    {
      set { values["ContentLanguage"] = value; }
    }

    /// <summary>
    /// FullName and Email can only be set here, while the CMS host's UserProfile also lets them be
    /// read.
    /// </summary>
    public string FullName
    {
      set { values["FullName"] = value; }
    }

    public string Portrait
    {
      set { values["Portrait"] = value; }
    }

    public string RegionalIsoCode
    {
      set { values["RegionalIsoCode"] = value; }
    }

    public string StartUrl
    {
      set { values["StartUrl"] = value; }
    }

    public string Email
    {
      set { values["Email"] = value; }
    }

    public string ProfileItemId
    {
      get
      {
        string value;
        return values.TryGetValue("ProfileItemId", out value) ? value : null;
      }
      set { values["ProfileItemId"] = value; }
    }

    // Reads the user's stored values.
    public void Initialize(string userName, bool isAuthenticated)
    {
      this.userName = userName;
      this.isAuthenticated = isAuthenticated;
      values.Clear();
      foreach (SettingsPropertyValue value in ProfileManager.Provider.GetPropertyValues(Context(), Properties()))
      {
        if (value.PropertyValue != null)
        {
          values[value.Name] = (string)value.PropertyValue;
        }
      }
      SerializedData = values.ContainsKey("SerializedData") ? HttpUtility.ParseQueryString(values["SerializedData"]) : null;
    }

    public void Save()
    {
      NameValueCollection custom = SerializedData as NameValueCollection;
      values["SerializedData"] = custom == null ? null : string.Join("&", custom.AllKeys.Select(key => HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(custom[key])));
      SettingsPropertyValueCollection collection = new SettingsPropertyValueCollection();
      foreach (SettingsProperty property in Properties())
      {
        string value;
        collection.Add(new SettingsPropertyValue(property) { PropertyValue = values.TryGetValue(property.Name, out value) ? value : null });
      }
      ProfileManager.Provider.SetPropertyValues(Context(), collection);
    }

    private SettingsContext Context()
    {
      SettingsContext context = new SettingsContext();
      context["UserName"] = userName;
      context["IsAuthenticated"] = isAuthenticated;
      return context;
    }

    private static SettingsPropertyCollection Properties()
    {
      SettingsPropertyCollection properties = new SettingsPropertyCollection();
      foreach (string name in Names)
      {
        properties.Add(new SettingsProperty(name) { PropertyType = typeof(string), SerializeAs = SettingsSerializeAs.String });
      }
      return properties;
    }
  }
}
