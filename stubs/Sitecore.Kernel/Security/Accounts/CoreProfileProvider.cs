// Stand-in for the profile provider the CMS host configures in its web.config (<profile>): a user's profile values in
// the aspnet_Profile table of the "core" database (AccountStore), in the framework's layout: PropertyNames holds
// "name:S:start:length:" for each value, PropertyValuesString the values one after another. Values are kept as text.
// Members nothing calls are not supported.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Text;
using System.Web.Profile;
using Sitecore.Data.DataProviders;

namespace Sitecore.Security.Accounts
{
  public class CoreProfileProvider : ProfileProvider
  {
    public override string ApplicationName { get; set; }

    public override void Initialize(string name, NameValueCollection config)
    {
      base.Initialize(name, config);
      ApplicationName = config["applicationName"] ?? "sitecore";
    }

    // The stored values of the user (context "UserName") for the properties asked; null for a value not stored.
    public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
    {
      Dictionary<string, string> stored = new Dictionary<string, string>();
      using (DataProviderReader reader = AccountStore.Api.CreateReader("SELECT {0}PropertyNames{1}, {0}PropertyValuesString{1} FROM {0}aspnet_Profile{1} WHERE {0}UserId{1} = {2}id{3}",
        "id", UserId((string)context["UserName"])))
      {
        if (reader.Read())
        {
          string[] names = AccountStore.Api.GetString(0, reader).Split(':');
          string text = AccountStore.Api.GetString(1, reader);
          for (int i = 0; i + 3 < names.Length; i += 4)
          {
            stored[names[i]] = text.Substring(int.Parse(names[i + 2]), int.Parse(names[i + 3]));
          }
        }
      }
      SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
      foreach (SettingsProperty property in collection)
      {
        string value;
        // A value with no stored entry comes back null, and a stored one comes back as plain text;
        // the framework's SQL profile provider instead gives the property's DefaultValue and
        // converts to the property's type.
        values.Add(new SettingsPropertyValue(property) { PropertyValue = stored.TryGetValue(property.Name, out value) ? value : null, IsDirty = false });
      }
      return values;
    }

    // Stores the values given (as text) in place of the user's stored ones.
    public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
    {
      StringBuilder names = new StringBuilder();
      StringBuilder text = new StringBuilder();
      foreach (SettingsPropertyValue value in collection)
      {
        if (value.PropertyValue != null)
        {
          string s = Convert.ToString(value.PropertyValue);
          names.Append(value.Name).Append(":S:").Append(text.Length).Append(':').Append(s.Length).Append(':');
          text.Append(s);
        }
      }
      Guid userId = UserId((string)context["UserName"]);
      AccountStore.Api.Execute("DELETE FROM {0}aspnet_Profile{1} WHERE {0}UserId{1} = {2}id{3}", "id", userId);
      AccountStore.Api.Execute("INSERT INTO {0}aspnet_Profile{1} VALUES ({2}id{3}, {2}names{3}, {2}text{3}, {2}binary{3}, {2}now{3})",
        "id", userId, "names", names.ToString(), "text", text.ToString(), "binary", new byte[0], "now", DateTime.UtcNow);
    }

    // The stored profiles of the users whose names are like the pattern (SQL LIKE: % for any text).
    public override ProfileInfoCollection FindProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
      ProfileInfoCollection profiles = new ProfileInfoCollection();
      using (DataProviderReader reader = AccountStore.Api.CreateReader("SELECT {0}u{1}.{0}UserName{1}, {0}u{1}.{0}LastActivityDate{1}, {0}p{1}.{0}LastUpdatedDate{1}, {0}p{1}.{0}PropertyValuesString{1} " +
        "FROM {0}aspnet_Users{1} {0}u{1} INNER JOIN {0}aspnet_Profile{1} {0}p{1} ON {0}p{1}.{0}UserId{1} = {0}u{1}.{0}UserId{1} WHERE {0}u{1}.{0}LoweredUserName{1} LIKE {2}name{3}",
        "name", usernameToMatch.ToLowerInvariant()))
      {
        while (reader.Read())
        {
          // Every profile is reported as not anonymous, and authenticationOption filters nothing;
          // the framework's SQL provider takes IsAnonymous from the user and filters by that
          // option.
          profiles.Add(new ProfileInfo(AccountStore.Api.GetString(0, reader), false, Convert.ToDateTime(reader.InnerReader.GetValue(1)),
            Convert.ToDateTime(reader.InnerReader.GetValue(2)), AccountStore.Api.GetString(3, reader).Length));
        }
      }
      // pageIndex and pageSize are not used: every match comes back and totalRecords counts them,
      // where the framework's SQL provider returns one page.
      totalRecords = profiles.Count;
      return profiles;
    }

    public override int DeleteProfiles(ProfileInfoCollection profiles)
    {
      int deleted = 0;
      foreach (ProfileInfo profile in profiles)
      {
        deleted += AccountStore.Api.Execute("DELETE FROM {0}aspnet_Profile{1} WHERE {0}UserId{1} = {2}id{3}", "id", UserId(profile.UserName));
      }
      return deleted;
    }

    private static Guid UserId(string username)
    {
      return AccountStore.GetId("aspnet_Users", "LoweredUserName", "UserId", username);
    }

    public override int DeleteProfiles(string[] usernames)
    {
      throw new NotSupportedException();
    }

    public override int DeleteInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
    {
      throw new NotSupportedException();
    }

    public override int GetNumberOfInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
    {
      throw new NotSupportedException();
    }

    public override ProfileInfoCollection GetAllProfiles(ProfileAuthenticationOption authenticationOption, int pageIndex, int pageSize, out int totalRecords)
    {
      throw new NotSupportedException();
    }

    public override ProfileInfoCollection GetAllInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
    {
      throw new NotSupportedException();
    }

    public override ProfileInfoCollection FindInactiveProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
    {
      throw new NotSupportedException();
    }
  }
}
