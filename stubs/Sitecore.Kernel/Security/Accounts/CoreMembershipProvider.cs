// Stand-in for the membership provider the CMS host configures in its web.config (<membership>): users and their
// passwords in the aspnet_Users and aspnet_Membership tables of the "core" database (AccountStore), passwords in clear
// (format 0). It checks a new user as the framework's SQL provider does: a name without commas, a password of
// minRequiredPasswordLength characters (config attribute), no second user of that name or key. Members nothing calls
// are not supported.
using System;
using System.Collections.Specialized;
using System.Web.Security;
using Sitecore.Data.DataProviders;

namespace Sitecore.Security.Accounts
{
  /// <summary>
  /// Unlike the framework's SqlMembershipProvider, which takes these from config, this stub fixes
  /// clear-text passwords, no question and answer, no unique email, no required non-alphanumeric
  /// characters and no lockout (unlimited attempts, zero window); only the application name and
  /// minimum password length are read from config.
  /// </summary>
  public class CoreMembershipProvider : MembershipProvider
  {
    private const string UserColumns = "SELECT {0}u{1}.{0}UserId{1}, {0}u{1}.{0}UserName{1}, {0}m{1}.{0}Email{1}, {0}m{1}.{0}IsApproved{1}, {0}m{1}.{0}IsLockedOut{1}, " +
      "{0}m{1}.{0}CreateDate{1}, {0}m{1}.{0}LastLoginDate{1}, {0}u{1}.{0}LastActivityDate{1}, {0}m{1}.{0}LastPasswordChangedDate{1}, {0}m{1}.{0}LastLockoutDate{1} " +
      "FROM {0}aspnet_Users{1} {0}u{1} INNER JOIN {0}aspnet_Membership{1} {0}m{1} ON {0}m{1}.{0}UserId{1} = {0}u{1}.{0}UserId{1} ";

    /// <summary>
    /// The minimum length defaults to 1 here, where the framework's provider defaults to 7.
    /// </summary>
    private int minRequiredPasswordLength = 1;

    public override string ApplicationName { get; set; }

    public override void Initialize(string name, NameValueCollection config)
    {
      base.Initialize(name, config);
      ApplicationName = config["applicationName"] ?? "sitecore";
      if (config["minRequiredPasswordLength"] != null)
      {
        minRequiredPasswordLength = int.Parse(config["minRequiredPasswordLength"]);
      }
    }

    public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer,
      bool isApproved, object providerUserKey, out MembershipCreateStatus status)
    {
      Guid userId = providerUserKey == null ? Guid.NewGuid() : (Guid)providerUserKey;
      if (string.IsNullOrEmpty(username) || username.Contains(",") || username.Length > 256)
      {
        status = MembershipCreateStatus.InvalidUserName;
      }
      else if (password == null || password.Length < minRequiredPasswordLength)
      {
        status = MembershipCreateStatus.InvalidPassword;
      }
      else if (User.Exists(username))
      {
        status = MembershipCreateStatus.DuplicateUserName;
      }
      else if (AccountStore.Exists("aspnet_Users", "UserId", userId.ToString()))
      {
        status = MembershipCreateStatus.DuplicateProviderUserKey;
      }
      else
      {
        DateTime now = DateTime.UtcNow;
        Guid applicationId = AccountStore.ApplicationId(ApplicationName);
        AccountStore.Api.Execute("INSERT INTO {0}aspnet_Users{1} VALUES ({2}app{3}, {2}id{3}, {2}name{3}, {2}lowered{3}, NULL, 0, {2}now{3})",
          "app", applicationId, "id", userId, "name", username, "lowered", username.ToLowerInvariant(), "now", now);
        AccountStore.Api.Execute("INSERT INTO {0}aspnet_Membership{1} VALUES ({2}app{3}, {2}id{3}, {2}password{3}, 0, '', NULL, {2}email{3}, {2}lowered{3}, " +
          "{2}question{3}, {2}answer{3}, {2}approved{3}, 0, {2}now{3}, {2}now{3}, {2}now{3}, {2}now{3}, 0, {2}now{3}, 0, {2}now{3}, NULL)",
          "app", applicationId, "id", userId, "password", password, "email", email, "lowered", email == null ? null : email.ToLowerInvariant(),
          "question", passwordQuestion, "answer", passwordAnswer, "approved", isApproved, "now", now);
        status = MembershipCreateStatus.Success;
        return GetUser(username, false);
      }
      return null;
    }

    // The user of that name, null where there is none.
    public override MembershipUser GetUser(string username, bool userIsOnline)
    {
      // userIsOnline is ignored, where the framework's provider updates the user's last activity
      // date when it is true.
      MembershipUserCollection users = Find("WHERE {0}u{1}.{0}LoweredUserName{1} = {2}name{3}", username.ToLowerInvariant());
      foreach (MembershipUser user in users)
      {
        return user;
      }
      return null;
    }

    // The users whose names are like the pattern (SQL LIKE: % for any text).
    public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
      // pageIndex and pageSize are ignored, so every matching user comes back and totalRecords is
      // their count, where the framework's provider returns one page.
      MembershipUserCollection users = Find("WHERE {0}u{1}.{0}LoweredUserName{1} LIKE {2}name{3}", usernameToMatch.ToLowerInvariant());
      totalRecords = users.Count;
      return users;
    }

    // Deletes the user with its membership, its roles and its profile.
    public override bool DeleteUser(string username, bool deleteAllRelatedData)
    {
      // deleteAllRelatedData is ignored, so roles and profile always go too, where the framework's
      // provider deletes only the membership record when it is false.
      MembershipUser user = GetUser(username, false);
      if (user == null)
      {
        return false;
      }
      foreach (string table in new[] { "aspnet_UsersInRoles", "aspnet_Profile", "aspnet_Membership", "aspnet_Users" })
      {
        AccountStore.Api.Execute("DELETE FROM {0}" + table + "{1} WHERE {0}UserId{1} = {2}id{3}", "id", user.ProviderUserKey);
      }
      return true;
    }

    public override bool ChangePassword(string username, string oldPassword, string newPassword)
    {
      // A new password that is too short gives false here, where the framework's provider throws
      // ArgumentException.
      if (newPassword == null || newPassword.Length < minRequiredPasswordLength)
      {
        return false;
      }
      return AccountStore.Api.Execute("UPDATE {0}aspnet_Membership{1} SET {0}Password{1} = {2}new{3}, {0}LastPasswordChangedDate{1} = {2}now{3} " +
        "WHERE {0}UserId{1} IN (SELECT {0}UserId{1} FROM {0}aspnet_Users{1} WHERE {0}LoweredUserName{1} = {2}name{3}) AND {0}Password{1} = {2}old{3}",
        "new", newPassword, "now", DateTime.UtcNow, "name", username.ToLowerInvariant(), "old", oldPassword) > 0;
    }

    // Gives the user a new random password.
    public override string ResetPassword(string username, string answer)
    {
      string password = Membership.GeneratePassword(Math.Max(minRequiredPasswordLength, 8), 0);
      AccountStore.Api.Execute("UPDATE {0}aspnet_Membership{1} SET {0}Password{1} = {2}password{3}, {0}LastPasswordChangedDate{1} = {2}now{3} " +
        "WHERE {0}UserId{1} IN (SELECT {0}UserId{1} FROM {0}aspnet_Users{1} WHERE {0}LoweredUserName{1} = {2}name{3})",
        "password", password, "now", DateTime.UtcNow, "name", username.ToLowerInvariant());
      return password;
    }

    public override bool UnlockUser(string userName)
    {
      return AccountStore.Api.Execute("UPDATE {0}aspnet_Membership{1} SET {0}IsLockedOut{1} = 0, {0}FailedPasswordAttemptCount{1} = 0 " +
        "WHERE {0}UserId{1} IN (SELECT {0}UserId{1} FROM {0}aspnet_Users{1} WHERE {0}LoweredUserName{1} = {2}name{3})", "name", userName.ToLowerInvariant()) > 0;
    }

    private MembershipUserCollection Find(string where, string name)
    {
      MembershipUserCollection users = new MembershipUserCollection();
      using (DataProviderReader reader = AccountStore.Api.CreateReader(UserColumns + where + " ORDER BY {0}u{1}.{0}UserName{1}", "name", name))
      {
        while (reader.Read())
        {
          Func<int, DateTime> date = column => Convert.ToDateTime(reader.InnerReader.GetValue(column));
          object email = reader.InnerReader.GetValue(2);
          users.Add(new MembershipUser(Name, AccountStore.Api.GetString(1, reader), AccountStore.Api.GetGuid(0, reader), email is DBNull ? null : (string)email,
            null, null, Convert.ToBoolean(reader.InnerReader.GetValue(3)), Convert.ToBoolean(reader.InnerReader.GetValue(4)),
            date(5), date(6), date(7), date(8), date(9)));
        }
      }
      return users;
    }

    public override bool EnablePasswordRetrieval
    {
      get { return false; }
    }

    public override bool EnablePasswordReset
    {
      get { return true; }
    }

    public override bool RequiresQuestionAndAnswer
    {
      get { return false; }
    }

    public override int MaxInvalidPasswordAttempts
    {
      get { return int.MaxValue; }
    }

    public override int PasswordAttemptWindow
    {
      get { return 0; }
    }

    public override bool RequiresUniqueEmail
    {
      get { return false; }
    }

    public override MembershipPasswordFormat PasswordFormat
    {
      get { return MembershipPasswordFormat.Clear; }
    }

    public override int MinRequiredPasswordLength
    {
      get { return minRequiredPasswordLength; }
    }

    public override int MinRequiredNonAlphanumericCharacters
    {
      get { return 0; }
    }

    public override string PasswordStrengthRegularExpression
    {
      get { return string.Empty; }
    }

    public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
    {
      throw new NotSupportedException();
    }

    public override string GetPassword(string username, string answer)
    {
      throw new NotSupportedException();
    }

    public override void UpdateUser(MembershipUser user)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// ValidateUser throws here, so no login can be checked through this stub, where the
    /// framework's provider compares the password.
    /// </summary>
    public override bool ValidateUser(string username, string password)
    {
      throw new NotSupportedException();
    }

    public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
    {
      throw new NotSupportedException();
    }

    public override string GetUserNameByEmail(string email)
    {
      throw new NotSupportedException();
    }

    public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
    {
      throw new NotSupportedException();
    }

    public override int GetNumberOfUsersOnline()
    {
      throw new NotSupportedException();
    }

    public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
      throw new NotSupportedException();
    }
  }
}
