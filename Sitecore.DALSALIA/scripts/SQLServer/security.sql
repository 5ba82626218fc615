CREATE TABLE [aspnet_Applications] ([ApplicationName] nvarchar(256) NOT NULL, [LoweredApplicationName] nvarchar(256) NOT NULL, [ApplicationId] uniqueidentifier NOT NULL PRIMARY KEY, [Description] nvarchar(256) NULL)
GO
CREATE TABLE [aspnet_Users] ([ApplicationId] uniqueidentifier NOT NULL REFERENCES [aspnet_Applications] ([ApplicationId]), [UserId] uniqueidentifier NOT NULL PRIMARY KEY, [UserName] nvarchar(256) NOT NULL, [LoweredUserName] nvarchar(256) NOT NULL, [MobileAlias] nvarchar(16) NULL, [IsAnonymous] bit NOT NULL, [LastActivityDate] datetime NOT NULL)
GO
CREATE TABLE [aspnet_Membership] ([ApplicationId] uniqueidentifier NOT NULL REFERENCES [aspnet_Applications] ([ApplicationId]), [UserId] uniqueidentifier NOT NULL PRIMARY KEY REFERENCES [aspnet_Users] ([UserId]), [Password] nvarchar(128) NOT NULL, [PasswordFormat] int NOT NULL, [PasswordSalt] nvarchar(128) NOT NULL, [MobilePIN] nvarchar(16) NULL, [Email] nvarchar(256) NULL, [LoweredEmail] nvarchar(256) NULL, [PasswordQuestion] nvarchar(256) NULL, [PasswordAnswer] nvarchar(128) NULL, [IsApproved] bit NOT NULL, [IsLockedOut] bit NOT NULL, [CreateDate] datetime NOT NULL, [LastLoginDate] datetime NOT NULL, [LastPasswordChangedDate] datetime NOT NULL, [LastLockoutDate] datetime NOT NULL, [FailedPasswordAttemptCount] int NOT NULL, [FailedPasswordAttemptWindowStart] datetime NOT NULL, [FailedPasswordAnswerAttemptCount] int NOT NULL, [FailedPasswordAnswerAttemptWindowStart] datetime NOT NULL, [Comment] ntext NULL)
GO
CREATE TABLE [aspnet_Roles] ([ApplicationId] uniqueidentifier NOT NULL REFERENCES [aspnet_Applications] ([ApplicationId]), [RoleId] uniqueidentifier NOT NULL PRIMARY KEY, [RoleName] nvarchar(256) NOT NULL, [LoweredRoleName] nvarchar(256) NOT NULL, [Description] nvarchar(256) NULL)
GO
CREATE TABLE [aspnet_UsersInRoles] ([UserId] uniqueidentifier NOT NULL REFERENCES [aspnet_Users] ([UserId]), [RoleId] uniqueidentifier NOT NULL REFERENCES [aspnet_Roles] ([RoleId]), PRIMARY KEY ([UserId], [RoleId]))
GO
CREATE TABLE [aspnet_Profile] ([UserId] uniqueidentifier NOT NULL PRIMARY KEY REFERENCES [aspnet_Users] ([UserId]), [PropertyNames] ntext NOT NULL, [PropertyValuesString] ntext NOT NULL, [PropertyValuesBinary] image NOT NULL, [LastUpdatedDate] datetime NOT NULL)
GO
CREATE TABLE [RolesInRoles] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [MemberRoleName] nvarchar(256) NOT NULL, [TargetRoleName] nvarchar(256) NOT NULL, [ApplicationName] nvarchar(256) NOT NULL, [Created] datetime NOT NULL)
GO
