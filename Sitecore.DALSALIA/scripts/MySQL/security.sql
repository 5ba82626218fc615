CREATE TABLE `aspnet_Applications` (`ApplicationName` VARCHAR(256) NOT NULL, `LoweredApplicationName` VARCHAR(256) NOT NULL, `ApplicationId` CHAR(36) NOT NULL PRIMARY KEY, `Description` VARCHAR(256) NULL)
;
CREATE TABLE `aspnet_Users` (`ApplicationId` CHAR(36) NOT NULL, `UserId` CHAR(36) NOT NULL PRIMARY KEY, `UserName` VARCHAR(256) NOT NULL, `LoweredUserName` VARCHAR(256) NOT NULL, `MobileAlias` VARCHAR(16) NULL, `IsAnonymous` TINYINT(1) NOT NULL, `LastActivityDate` DATETIME(6) NOT NULL)
;
CREATE TABLE `aspnet_Membership` (`ApplicationId` CHAR(36) NOT NULL, `UserId` CHAR(36) NOT NULL PRIMARY KEY, `Password` VARCHAR(128) NOT NULL, `PasswordFormat` INT NOT NULL, `PasswordSalt` VARCHAR(128) NOT NULL, `MobilePIN` VARCHAR(16) NULL, `Email` VARCHAR(256) NULL, `LoweredEmail` VARCHAR(256) NULL, `PasswordQuestion` VARCHAR(256) NULL, `PasswordAnswer` VARCHAR(128) NULL, `IsApproved` TINYINT(1) NOT NULL, `IsLockedOut` TINYINT(1) NOT NULL, `CreateDate` DATETIME(6) NOT NULL, `LastLoginDate` DATETIME(6) NOT NULL, `LastPasswordChangedDate` DATETIME(6) NOT NULL, `LastLockoutDate` DATETIME(6) NOT NULL, `FailedPasswordAttemptCount` INT NOT NULL, `FailedPasswordAttemptWindowStart` DATETIME(6) NOT NULL, `FailedPasswordAnswerAttemptCount` INT NOT NULL, `FailedPasswordAnswerAttemptWindowStart` DATETIME(6) NOT NULL, `Comment` LONGTEXT NULL)
;
CREATE TABLE `aspnet_Roles` (`ApplicationId` CHAR(36) NOT NULL, `RoleId` CHAR(36) NOT NULL PRIMARY KEY, `RoleName` VARCHAR(256) NOT NULL, `LoweredRoleName` VARCHAR(256) NOT NULL, `Description` VARCHAR(256) NULL)
;
CREATE TABLE `aspnet_UsersInRoles` (`UserId` CHAR(36) NOT NULL, `RoleId` CHAR(36) NOT NULL, PRIMARY KEY (`UserId`, `RoleId`))
;
CREATE TABLE `aspnet_Profile` (`UserId` CHAR(36) NOT NULL PRIMARY KEY, `PropertyNames` LONGTEXT NOT NULL, `PropertyValuesString` LONGTEXT NOT NULL, `PropertyValuesBinary` LONGBLOB NOT NULL, `LastUpdatedDate` DATETIME(6) NOT NULL)
;
CREATE TABLE `RolesInRoles` (`Id` CHAR(36) NOT NULL PRIMARY KEY, `MemberRoleName` VARCHAR(256) NOT NULL, `TargetRoleName` VARCHAR(256) NOT NULL, `ApplicationName` VARCHAR(256) NOT NULL, `Created` DATETIME(6) NOT NULL)
;
