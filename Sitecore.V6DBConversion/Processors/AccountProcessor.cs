/*
 * Copies Sitecore 5.3-style user and role items from a content database into ASP.NET membership,
 * roles and Sitecore user profiles for one domain. Process first reads the security templates XML
 * to collect custom User fields and add them to the core User template. It then walks the
 * database's items four separate times: create users, create roles, link users and roles to roles,
 * then copy stored profile properties. This order matters because role assignment needs both the
 * accounts and the roles to exist already. Progress and problems are reported only through the
 * IOutput given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Web.Profile;
using System.Web.Security;
using System.Xml;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Data.Proxies;
using Sitecore.Diagnostics;
using Sitecore.IO;
using Sitecore.Security;
using Sitecore.Security.Accounts;
using Sitecore.Security.Domains;
using Sitecore.SecurityModel;
using Sitecore.SecurityModel.Cryptography;
using Sitecore.StringExtensions;
using Sitecore.Xml;

namespace Sitecore.V6DBConversion.Processors
{
    public class AccountProcessor
    {
        /// <summary>
        /// The role-in-role lookup reads the first of these two fields and uses the second only
        /// when the first is empty.
        /// </summary>
        private static readonly ID RoleInRoleFieldID = ID.Parse("{573962A1-B569-428C-8ED8-2DD50264AC13}");
        private static readonly ID RoleInRoleFieldID2 = ID.Parse("{CCB11355-CD36-4785-BFFA-4F12484348EA}");
        private static readonly ID AnonimousRoleID = ID.Parse("{4AF789F7-750F-45C1-B4F0-669A6348482E}");
        private static readonly String MD5OfNothing = "D41D8CD98F00B204E9800998ECF8427E";
        private static readonly ID PasswordFieldID = ID.Parse("{BB003F3F-1C68-4D36-90AF-39B568B94DFE}");
        private static readonly ID FullnameFieldID = ID.Parse("{4C9B18DC-7794-47C6-9C27-A2ACC39885B1}");
        private static readonly ID PortraitFieldID = ID.Parse("{8E9497D4-0BC1-4BDC-9038-B31EBDD01EC7}");
        private static readonly ID EmailFieldID = ID.Parse("{F8EA6802-85A0-4FCD-B90A-FC06F1672E9D}");
        private static readonly ID StartUrlFieldID = ID.Parse("{064B6051-3518-415A-B136-551E45531459}");
        private static readonly ID ClientLanguageFieldID = ID.Parse("{FCF4296B-B11A-4C74-B922-A4DDC451F2EA}");
        private static readonly ID ContentLanguageFieldID = ID.Parse("{B2500C95-A7C3-4AB3-AFF5-192563358F03}");
        private static readonly ID RegionalIsoCodeFieldID = ID.Parse("{843B2A3C-C798-4F07-88BD-6EE9479F1D1F}");
        private static readonly ID WallpaperFieldID = ID.Parse("{E20FD18B-6F85-4A71-A086-BEE3C0546277}");

        /// <summary>
        /// One custom User field from the security templates XML: its field ID on the user items,
        /// the property name it is saved under in the profile, and the field type given to the
        /// template field when it is added.
        /// </summary>
        private struct FieldInfo
        {
            public ID FieldId;
            public string Name;
            public string Type;
        }

        public static readonly string SitecoreDomainName = "sitecore";
        public static readonly string PathToSecurityTemplates = "/sitecore/shell/Security Templates.xml";
        public static readonly string DefaultUserProfileId = "{AE4C4969-5B7E-4B4E-9042-B2D8701CE214}";

        private IOutput _output;
        /// <summary>
        /// When set, Process first deletes every user, role and profile of the target domain, so
        /// the transfer starts from an empty domain.
        /// </summary>
        public bool DomainClearing { get; set; }
        /// <summary>
        /// When set, new membership users get the user item's ID as their provider user key.
        /// </summary>
        public bool PreserveIds { get; set; }
        /// <summary>
        /// When set, each transferred user is also put into the client users role, in addition to
        /// the roles listed on the item.
        /// </summary>
        public bool AddClientUserRole { get; set; }
        /// <summary>
        /// Field types that are expected; a custom field with any other type only causes a warning
        /// and is still transferred.
        /// </summary>
        private readonly List<string> _knownFieldTypes = new List<string>(new[]{"text", "memo", "rich text", "html", "password", "checkbox", "droplink", "lookup", "droplist", "valuelookup", "checklist", "tristate"});
        /// <summary>
        /// Field names allowed on the Role template; any other name makes ParseSecurityTemplates
        /// report that role fields will not be transferred.
        /// </summary>
        private readonly List<string> _roleTemplateFields = new List<string>(new[]{"icon", "roles", "__inherit security"});
        /// <summary>
        /// Field names that are not treated as custom profile properties, because CopyProfileData
        /// or the role assignment step already handles them or they are not transferred; the
        /// compare uses the lowercased name.
        /// </summary>
        private readonly List<string> _knownProfileFields = new List<string>(new[]{"icon", "administrator", "password", "roles", "fullname", "portrait", "email", "start url", "clientlanguage", "contentlanguage", "regionalisocode", "defaultitem", "wallpaper", "__inherit security"});
        private PasswordGenerator _passwordGenerator = new PasswordGenerator();
        /// <summary>
        /// Filled by ParseUserCustomProfileFields; it stays empty when the XML file is missing, and
        /// then no custom properties are copied.
        /// </summary>
        private List<FieldInfo> _customProfileProperties = new List<FieldInfo>();

        public AccountProcessor(IOutput output)
        {
            _output = output;
        }

        /// <summary>
        /// Always returns Successed; failures on single accounts are logged and the run continues
        /// with the next item.
        /// </summary>
        public ProcessingResult Process(Database database, Domain domain)
        {
            ParseSecurityTemplates();

            using (new KeepAliveTimer(_output))
            {
                using (new SecurityDisabler())
                {
                    // The domain switch makes Context.Domain inside the Transfer methods resolve
                    // to the given domain, so item names become names like domain\name.
                    using (new DomainSwitcher(domain))
                    {
                        if (DomainClearing)
                        {
                            ClearDomain(domain);
                        }

                        _output.Info("Users", 3);
                        Utils.IterateItems(database, TransferUser);

                        _output.Info("Roles", 3);
                        Utils.IterateItems(database, TransferRole);

                        _output.Info("Role assignments", 3);
                        Utils.IterateItems(database, TransferRoleAssignment);

                        _output.Info("Profiles", 3);
                        Utils.IterateItems(database, TransferUserProfile);
                    }
                }
            }

            return ProcessingResult.Successed;
        }

        /// <summary>
        /// Removes the domain's users, then the roles whose names start with "domain\" (after
        /// taking their members out), then the profiles. The "%" joined to the domain name is the
        /// pattern given to FindUsersByName and FindProfilesByUserName.
        /// </summary>
        private void ClearDomain(Domain domain)
        {
            string filter = domain.GetFullName("%");
            string roleFilter = domain.Name + '\\';
            MembershipUserCollection users = Membership.FindUsersByName(filter);
            foreach (MembershipUser user in users)
            {
                Membership.DeleteUser(user.UserName);
            }

            string[] roles = Roles.GetAllRoles();
            foreach (string role in roles)
            {
                if (role.StartsWith(roleFilter))
                {
                    string[] usersInRole = Roles.GetUsersInRole(role);
                    if (usersInRole != null && usersInRole.Length > 0)
                    {
                        // Members are removed first, and the role is deleted with
                        // throwOnPopulatedRole set to false.
                        Roles.RemoveUsersFromRole(usersInRole, role);
                    }

                    Roles.DeleteRole(role, false);
                }
            }

            ProfileInfoCollection profiles = ProfileManager.FindProfilesByUserName(ProfileAuthenticationOption.All, filter);
            if (profiles != null && profiles.Count > 0)
            {
                ProfileManager.DeleteProfiles(profiles);
            }
        }

        /// <summary>
        /// Creates or refreshes one membership user per User item. If the password field is empty
        /// or equals MD5OfNothing, the new password is the user name itself, e.g. item "jdoe" gets
        /// password "jdoe". Otherwise a random password is generated and the stored field value is
        /// kept as the profile's LegacyPassword.
        /// </summary>
        private void TransferUser(Item item)
        {
            if (item.TemplateID != TemplateIDs.User) return;

            string fullUserName = Context.Domain.GetFullName(item.Name);
            bool blankPassword = item[PasswordFieldID].IsNullOrEmpty() || String.Compare(item[PasswordFieldID].Trim(), MD5OfNothing, true) == 0;
            string password = blankPassword ? item.Name : _passwordGenerator.Generate();
            MembershipUser currentUser = Membership.GetUser(fullUserName);

            bool userExists = currentUser != null;
            // An existing user is unlocked and stripped of all roles, so the role assignment pass
            // later sets roles only from the item.
            if (userExists)
            {
                if (currentUser.IsLockedOut)
                {
                    currentUser.UnlockUser();
                }

                _output.Info("Processing user '", false);
                _output.Info(fullUserName, false, true);
                _output.Info("'.");
                string[] roles = Roles.GetRolesForUser(fullUserName);

                if (roles != null && roles.Length > 0)
                {
                    Roles.RemoveUserFromRoles(fullUserName, roles);
                }

                // ResetPassword returns a generated password, which then serves as the old
                // password for ChangePassword, so the current password need not be known.
                string temporaryPassword = currentUser.ResetPassword();
                if (!currentUser.ChangePassword(temporaryPassword, password))
                {
                    _output.Error("Failed to change user password", null);
                }

                if (blankPassword)
                {
                    _output.Info("The password for user '", false);
                    _output.Info(fullUserName, false, true);
                    _output.Info("' is blank. The password will be changed to '{0}'".FormatWith(password));
                }
            }
            else
            {
                bool isAdmin = item[UserFieldIDs.Administrator] == "1";

                string email = item[EmailFieldID];
                _output.Info("Creating '", false);
                _output.Info(fullUserName, false, true);
                _output.Info("'");
                _output.Info("Admin: " + isAdmin);

                try
                {
                    // Starts as Success so that the plain CreateUser path, which gives no status,
                    // adds no status text to the error message.
                    MembershipCreateStatus createStatus = MembershipCreateStatus.Success;
                    if (PreserveIds)
                    {
                        currentUser = Membership.CreateUser(fullUserName, password, email, null, null, true, item.ID.ToGuid(), out createStatus);
                    }
                    else
                    {
                        currentUser = Membership.CreateUser(fullUserName, password, email);
                    }

                    if (currentUser == null)
                    {
                        string status = (createStatus != MembershipCreateStatus.Success) ? " Returned message: " + createStatus : string.Empty;
                        _output.Error("User creation failed." + status, null);
                        // A failed creation ends the method here, so no profile data is written
                        // for that item.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _output.Error("User creation failed.", ex);
                    return;
                }

                if (blankPassword)
                {
                    _output.Info("The password for user '", false);
                    _output.Info(fullUserName, false, true);
                    _output.Info("' is blank. The password will be changed to '{0}'".FormatWith(password));
                }

                _output.Info("User created.");
            }

            User user = User.FromName(fullUserName, true);
            Assert.IsNotNull(user, "Cannot get a user");

            // Only an existing user has old custom profile values to clear before the fresh copy.
            if (userExists)
            {
                ClearCustomProperties(user.Profile);
            }

            CopyProfileData(user, item, !blankPassword);
        }

        /// <summary>
        /// Clears custom profile values only when SerializedData is a NameValueCollection, by
        /// replacing it with an empty one and saving.
        /// </summary>
        private void ClearCustomProperties(UserProfile profile)
        {
            if (profile.SerializedData != null && profile.SerializedData is System.Collections.Specialized.NameValueCollection)
            {
                profile.SerializedData = new System.Collections.Specialized.NameValueCollection();
                profile.Save();
            }
        }

        /// <summary>
        /// Custom properties are copied only when the item's field has a value, whereas the
        /// standard profile fields below are always overwritten, even with empty strings.
        /// </summary>
        private void CopyProfileData(User user, Item item, bool copyPassword)
        {
            foreach (FieldInfo prop in _customProfileProperties)
            {
                if (!item[prop.FieldId].IsNullOrEmpty())
                {
                    user.Profile[prop.Name] = item[prop.FieldId];
                }
            }

            if (copyPassword)
            {
                user.Profile.LegacyPassword = item[PasswordFieldID];
            }

            user.Profile.IsAdministrator = item[UserFieldIDs.Administrator] == "1";
            user.Profile.ClientLanguage = item[ClientLanguageFieldID];
            user.Profile.ContentLanguage = item[ContentLanguageFieldID];
            user.Profile.FullName = item[FullnameFieldID];
            user.Profile.Portrait = FixPortrait(item[PortraitFieldID]);
            user.Profile.RegionalIsoCode = item[RegionalIsoCodeFieldID];
            user.Profile.StartUrl = item[StartUrlFieldID];
            user.Profile["Wallpaper"] = item[WallpaperFieldID];
            user.Profile.Email = item[EmailFieldID];

            // Users with no profile item get DefaultUserProfileId.
            if (user.Profile.ProfileItemId.IsNullOrEmpty())
            {
                user.Profile.ProfileItemId = DefaultUserProfileId;
            }

            user.Profile.Save();
        }

        /// <summary>
        /// Cuts the standard theme folder off a portrait path, e.g.
        /// "/sitecore/shell/themes/standard/People/user.png" becomes "People/user.png"; other
        /// values pass through unchanged.
        /// </summary>
        private static string FixPortrait(string link)
        {
            if (link.StartsWith("/sitecore/shell/themes/standard/", true))
            {
                return link.Substring("/sitecore/shell/themes/standard/".Length);
            }
            return link;
        }

        /// <summary>
        /// Handles User and Role items: for a user it reads the Roles field, for a role the
        /// role-in-role fields, and it adds each resolved role that the account does not already
        /// have. Accounts that were not created earlier are skipped without a message.
        /// </summary>
        private void TransferRoleAssignment(Item item)
        {
            if (item.TemplateID != TemplateIDs.User && item.TemplateID != TemplateIDs.Role) return;

            Domain domain = Context.Domain;
            bool isUser = item.TemplateID == TemplateIDs.User;
            string fullName = domain.GetFullName(isUser ? item.Name : MapRoleName(item.Name));

            Role role = null;
            if (!isUser && !Role.Exists(fullName))
            {
                return;
            }
                
            if (!isUser)
            {
                role = Role.FromName(fullName);
            }

            if (isUser && !User.Exists(fullName))
            {
                return;
            }

            string roles;
            if (isUser)
            {
                roles = item[UserFieldIDs.Roles];
            }
            else
            {
                roles = item[RoleInRoleFieldID];
                if (roles.IsNullOrEmpty())
                {
                    roles = item[RoleInRoleFieldID2];
                }
            }

            List<string> roleNames = new List<string>();
            // A user item whose ID equals AnonimousRoleID is not given the client users role.
            if (isUser && AddClientUserRole && item.ID != AnonimousRoleID)
            {
                roleNames.Add(Constants.SitecoreClientUsersRole);
            }

            roleNames.AddRange(GetRoleNames(roles, fullName, isUser, item.Database));

            foreach (string fullRoleName in roleNames)
            {
                if (isUser)
                {
                    if (!Roles.IsUserInRole(fullName, fullRoleName))
                    {
                        _output.Info("User '" + fullName + "' has been assigned to the '" + fullRoleName + "' role.");
                        Roles.AddUserToRole(fullName, fullRoleName);
                    }
                }
                else
                {
                    Role toRole = Role.FromName(fullRoleName);
                    if (!RolesInRolesManager.IsRoleInRole(role, toRole, false))
                    {
                        _output.Info("Role '" + fullName + "' now is a member of the '" + fullRoleName + "' role.");
                        RolesInRolesManager.AddRoleToRole(role, toRole);
                    }
                }
            }
        }

        /// <summary>
        /// Parses a pipe-separated list of item IDs, e.g. "{id1}||{id2}" gives two entries, and
        /// maps each role item to a full role name in the current domain. Tokens that are not IDs
        /// are dropped silently; missing items and roles that do not exist are warned about and
        /// left out. The everyone role is kept even though it is never created as a role.
        /// </summary>
        private IList<string> GetRoleNames(string roles, string accountName, bool isUser, Database database)
        {
            string[] roleIds = roles.Split(new[]{'|'}, StringSplitOptions.RemoveEmptyEntries);

            List<string> roleNames = new List<string>();
            foreach (string roleId in roleIds)
            {
                if (ID.IsID(roleId))
                {
                    Item roleItem = database.GetItem(ID.Parse(roleId));

                    if (roleItem == null)
                    {
                        _output.Warn("Could not find role by id: {0} ({1}: {2})".FormatWith(roleId, isUser ? "User" : "Role", accountName));
                        continue;
                    }

                    string fullRoleName = Context.Domain.GetFullName(MapRoleName(roleItem.Name));
                    if (!Context.Domain.IsEveryoneRole(roleItem.Name) && !Role.Exists(fullRoleName))
                    {
                        _output.Warn("Role '{0}' does not exist.".FormatWith(fullRoleName));
                        continue;
                    }

                    roleNames.Add(fullRoleName);
                }
            }
            return roleNames;
        }

        /// <summary>
        /// Only "guest", in any case, is renamed, to "Guests"; every other name is returned as
        /// given.
        /// </summary>
        public static string MapRoleName(string roleName)
        {
            if (String.Compare(roleName, "guest", true) == 0)
            {
                return "Guests";
            }

            return roleName;
        }

        private void CreateRole(string roleName)
        {
            // The everyone role is skipped with no message.
            if (Domain.Current.IsEveryoneRole(roleName)) return;

            if (Roles.RoleExists(roleName))
            {
                _output.Info("Role '", false);
                _output.Info(roleName, false, true);
                _output.Info("' already exists. Skipped.");
                return;
            }

            _output.Info("Creating role: '", false);
            _output.Info(roleName, false, true);
            _output.Info("'");

            try
            {
                Roles.CreateRole(roleName);
            }
            catch (Exception ex)
            {
                // A failed creation is logged and the run continues with the next role.
                _output.Error("Role creation failed.", ex);
            }
        }

        private void TransferRole(Item item)
        {
            if (item.TemplateID != TemplateIDs.Role) return;

            Domain domain = Context.Domain;
            string fullName = domain.GetFullName(MapRoleName(item.Name));

            CreateRole(fullName);
        }

        /// <summary>
        /// Copies the stored properties whose keys start with "domain\name:" into the user's
        /// profile, under the rest of the key. For domain "sitecore" and item "jdoe", key
        /// "sitecore\jdoe:Theme" becomes profile property "Theme". Users with no such keys are
        /// skipped.
        /// </summary>
        private void TransferUserProfile(Item item)
        {
            if (item.TemplateID != TemplateIDs.User) return;

            string fullUsername = Context.Domain.GetFullName(item.Name);

            string prefix = Context.Domain.Name + '\\' + item.Name + ":";

            var props = item.Database.DataManager.GetPropertyKeys(prefix);
            if (props.Count == 0) return;

            _output.Info("Transferring profile data for '", false);
            _output.Info(fullUsername, false, true);
            _output.Info("'. Number of values: " + props.Count);

            int start = prefix.Length;
            // The profile is loaded with Initialize for the full user name; only the found keys
            // are set before saving.
            UserProfile profile = new UserProfile();
            profile.Initialize(fullUsername, true);
            foreach (var prop in props)
            {
                string value = item.Database.DataManager.GetProperty(prop);
                profile[prop.Substring(start)] = value;
            }

            profile.Save();
        }

        /// <summary>
        /// Returns null when the file does not exist, cannot be read or is not valid XML; only the
        /// read and parse failures are logged here.
        /// </summary>
        private XmlDocument LoadTemplatesXml()
        {
            string pathToTemplates = FileUtil.MapPath(PathToSecurityTemplates);
            if (!File.Exists(pathToTemplates))
            {
                return null;
            }

            _output.Info("Parsing 'Security templates.xml' file", 3);

            string xmlContent;
            try
            {
                using (StreamReader sr = new StreamReader(File.OpenRead(pathToTemplates)))
                {
                    xmlContent = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                _output.Error("Failed to read file '{0}'".FormatWith(pathToTemplates), ex);
                return null;
            }

            XmlDocument xDoc = new XmlDocument();
            try
            {
                xDoc.LoadXml(xmlContent);
            }
            catch (Exception ex)
            {
                _output.Error("Failed to parse file '{0}'".FormatWith(pathToTemplates), ex);
                return null;
            }
            return xDoc;
        }

        /// <summary>
        /// Rebuilds _customProfileProperties from the field nodes of the "User" template. It skips
        /// fields with a missing attribute, an empty name, a name in _knownProfileFields or an id
        /// that is not an ID. An unknown type only draws a warning.
        /// </summary>
        private void ParseUserCustomProfileFields(XmlDocument xDoc)
        {
            _customProfileProperties = new List<FieldInfo>();
            XmlNode userTemplate = xDoc.SelectSingleNode("/templates/template[@name='User']");

            if (userTemplate != null)
            {
                XmlNodeList fields = userTemplate.SelectNodes("section/field");
                if (fields != null)
                {
                    foreach (XmlNode field in fields)
                    {
                        XmlAttribute id = field.Attributes["id"];
                        XmlAttribute name = field.Attributes["name"];
                        XmlAttribute type = field.Attributes["type"];

                        if (id == null || name == null || type == null)
                        {
                            _output.Warn("One of the attributes is missed. Field skipped.");
                            continue;
                        }

                        string fieldName = name.Value;
                        if (fieldName.IsNullOrEmpty())
                        {
                            _output.Warn("Attribute 'name' is empty. Field skipped.");
                            continue;
                        }

                        if (_knownProfileFields.Contains(fieldName.ToLower()))
                        {
                            continue;
                        }

                        string fieldType = type.Value;
                        if (!_knownFieldTypes.Contains(fieldType.ToLower()))
                        {
                            _output.Warn("Field '{0}' has unexpected field type '{1}'.".FormatWith(fieldName, fieldType));
                        }

                        if (!MainUtil.IsID(id.Value))
                        {
                            _output.Warn("Field '{0}' has wrong 'id' attribute. Field skipped.".FormatWith(fieldName));
                            continue;
                        }

                        ID fieldId = new ID(id.Value);

                        _customProfileProperties.Add(new FieldInfo{FieldId = fieldId, Name = fieldName, Type = fieldType});
                    }
                }
            }
        }

        private void ParseSecurityTemplates()
        {
            // A missing or unreadable file ends parsing, and the transfer then runs with no custom
            // properties.
            XmlDocument xDoc = LoadTemplatesXml();
            if (xDoc == null)
            {
                _output.Error("The /sitecore/shell/Security templates.xml file is missing! Please refer to the documentation about how to copy this file to the target solution.", null);
                return;
            }

            ParseUserCustomProfileFields(xDoc);

            XmlNodeList roleFields = xDoc.SelectNodes("/templates/template[@name='Role']/section/field");
            if (roleFields != null)
            {
                foreach (XmlNode field in roleFields)
                {
                    XmlAttribute name = field.Attributes["name"];
                    if (name != null && !_roleTemplateFields.Contains(name.Value.ToLower()))
                    {
                        _output.Error("The V5.3 'security templates.xml' file contains definitions for one or more custom fields for the 'Role' template. This is not supported in V6. The values of these fields will NOT be transferred.", null);
                        // One error is enough; the loop stops at the first role field that is not
                        // allowed.
                        break;
                    }
                }
            }

            // modifying 'User' template, adding new fields from 'security templates.xml' file
            using (new SecurityDisabler())
            {
                Item userTemplate = Client.CoreDatabase.GetItem(ID.Parse(TemplateIDs.User));
                if (userTemplate == null)
                {
                    _output.Error("Cannot find user template.", null);
                    return;
                }

                Item dataSection = userTemplate.Children["data"];
                if (dataSection == null)
                {
                    _output.Error("Cannot find 'data' template secution in 'User' template.", null);
                    return;
                }

                // Each custom field is added under the User template's "data" section with its
                // original ID, so item[prop.FieldId] on user items and the new template field
                // refer to the same ID. A field is skipped when the section already has a child of
                // that name or when any core item already uses that ID.
                foreach (FieldInfo prop in _customProfileProperties)
                {
                    if (dataSection.Children[prop.Name] != null)
                    {
                        continue;
                    }

                    if (Client.CoreDatabase.GetItem(prop.FieldId) != null)
                    {
                        _output.Info("Field with id '{0}' will not be added to 'User' template since item with the same id already exists".FormatWith(prop.FieldId));
                        continue;
                    }

                    _output.Info("Adding field '{0}' to the 'user' template.".FormatWith(prop.Name));
                    try
                    {
                        Item field = ItemManager.AddFromTemplate(prop.Name, TemplateIDs.TemplateField, dataSection, prop.FieldId);
                        field.Editing.BeginEdit();
                        field["Type"] = prop.Type;
                        field.Editing.EndEdit();
                    }
                    catch (Exception ex)
                    {
                        // A failed insert is logged and the remaining fields are still processed.
                        _output.Error("Failed to insert '{0}' field to the 'User' template".FormatWith(prop.Name), ex);
                    }
                }
            }

            _output.Info("Done.");
        }
    }
}
