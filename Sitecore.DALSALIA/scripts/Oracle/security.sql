-- The membership tables with the names and columns of the other vendors' scripts, quoted to keep their case. GUIDs are
-- 32-character strings, booleans NUMBER(1); Oracle keeps '' as NULL, so the string columns take NULL, but for
-- RolesInRoles.ApplicationName, which the provider writes as 1C3E8077ADB940168F06F27ED5695F3B when empty. Column names
-- longer than Oracle's 30 characters are shortened (FailedPwd...).
CREATE TABLE "aspnet_Applications" ("ApplicationName" NVARCHAR2(256), "LoweredApplicationName" NVARCHAR2(256), "ApplicationId" CHAR(32) NOT NULL PRIMARY KEY, "Description" NVARCHAR2(256))
;
CREATE TABLE "aspnet_Users" ("ApplicationId" CHAR(32) NOT NULL, "UserId" CHAR(32) NOT NULL PRIMARY KEY, "UserName" NVARCHAR2(256), "LoweredUserName" NVARCHAR2(256), "MobileAlias" NVARCHAR2(16), "IsAnonymous" NUMBER(1) NOT NULL, "LastActivityDate" TIMESTAMP NOT NULL)
;
CREATE TABLE "aspnet_Membership" ("ApplicationId" CHAR(32) NOT NULL, "UserId" CHAR(32) NOT NULL PRIMARY KEY, "Password" NVARCHAR2(128), "PasswordFormat" NUMBER(10) NOT NULL, "PasswordSalt" NVARCHAR2(128), "MobilePIN" NVARCHAR2(16), "Email" NVARCHAR2(256), "LoweredEmail" NVARCHAR2(256), "PasswordQuestion" NVARCHAR2(256), "PasswordAnswer" NVARCHAR2(128), "IsApproved" NUMBER(1) NOT NULL, "IsLockedOut" NUMBER(1) NOT NULL, "CreateDate" TIMESTAMP NOT NULL, "LastLoginDate" TIMESTAMP NOT NULL, "LastPasswordChangedDate" TIMESTAMP NOT NULL, "LastLockoutDate" TIMESTAMP NOT NULL, "FailedPwdTryCount" NUMBER(10) NOT NULL, "FailedPwdTryWindowStart" TIMESTAMP NOT NULL, "FailedPwdAnswerTryCount" NUMBER(10) NOT NULL, "FailedPwdAnswerTryWindowStart" TIMESTAMP NOT NULL, "Comment" NCLOB)
;
CREATE TABLE "aspnet_Roles" ("ApplicationId" CHAR(32) NOT NULL, "RoleId" CHAR(32) NOT NULL PRIMARY KEY, "RoleName" NVARCHAR2(256), "LoweredRoleName" NVARCHAR2(256), "Description" NVARCHAR2(256))
;
CREATE TABLE "aspnet_UsersInRoles" ("UserId" CHAR(32) NOT NULL, "RoleId" CHAR(32) NOT NULL, PRIMARY KEY ("UserId", "RoleId"))
;
CREATE TABLE "aspnet_Profile" ("UserId" CHAR(32) NOT NULL PRIMARY KEY, "PropertyNames" NCLOB, "PropertyValuesString" NCLOB, "PropertyValuesBinary" BLOB NOT NULL, "LastUpdatedDate" TIMESTAMP NOT NULL)
;
CREATE TABLE "RolesInRoles" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "MemberRoleName" NVARCHAR2(256), "TargetRoleName" NVARCHAR2(256), "ApplicationName" NVARCHAR2(256) NOT NULL, "Created" TIMESTAMP NOT NULL)
;
