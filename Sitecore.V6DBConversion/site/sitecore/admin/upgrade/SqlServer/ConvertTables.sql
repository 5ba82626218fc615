-- Keeps the 5.x tables as <T>Old, creates the v6 tables and copies the rows.
EXEC sp_rename 'Items', 'ItemsOld'
GO
EXEC sp_rename 'SharedFields', 'SharedFieldsOld'
GO
EXEC sp_rename 'UnversionedFields', 'UnversionedFieldsOld'
GO
EXEC sp_rename 'VersionedFields', 'VersionedFieldsOld'
GO
CREATE TABLE [Items] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(256) NOT NULL, [TemplateID] uniqueidentifier NOT NULL, [MasterID] uniqueidentifier NOT NULL, [ParentID] uniqueidentifier NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [SharedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [UnversionedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [VersionedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [Blobs] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [BlobId] uniqueidentifier NOT NULL, [Index] int NOT NULL, [Data] image NOT NULL, [Created] datetime NOT NULL)
GO
CREATE TABLE [Archive] ([ArchivalId] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [ParentId] uniqueidentifier NOT NULL, [Name] nvarchar(256) NOT NULL, [OriginalLocation] ntext NOT NULL, [ArchiveDate] datetime NOT NULL, [ArchivedBy] nvarchar(50) NOT NULL, [ArchiveName] nvarchar(50) NOT NULL)
GO
CREATE TABLE [ArchivedItems] ([RowId] uniqueidentifier NOT NULL PRIMARY KEY, [ArchivalId] uniqueidentifier NOT NULL, [ItemId] uniqueidentifier NOT NULL, [Name] nvarchar(256) NOT NULL, [TemplateID] uniqueidentifier NOT NULL, [MasterID] uniqueidentifier NOT NULL, [ParentID] uniqueidentifier NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [ArchivedFields] ([RowId] uniqueidentifier NOT NULL PRIMARY KEY, [ArchivalId] uniqueidentifier NOT NULL, [SharingType] nvarchar(50) NOT NULL, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [EventQueue] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [EventType] nvarchar(256) NOT NULL, [InstanceType] nvarchar(256) NOT NULL, [EventData] ntext NOT NULL, [InstanceName] nvarchar(128) NOT NULL, [RaiseLocally] int NOT NULL, [RaiseGlobally] int NOT NULL, [UserName] nvarchar(128) NOT NULL, [Stamp] timestamp NOT NULL, [Created] datetime NOT NULL)
GO
CREATE TABLE [Shadows] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [ProxyID] uniqueidentifier NOT NULL, [TargetID] uniqueidentifier NOT NULL, [TargetDatabase] nvarchar(50) NOT NULL)
GO
CREATE TABLE [Links] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [SourceDatabase] nvarchar(50) NOT NULL, [SourceItemID] uniqueidentifier NOT NULL, [SourceLanguage] nvarchar(50) NOT NULL, [SourceVersion] int NOT NULL, [SourceFieldID] uniqueidentifier NOT NULL, [TargetDatabase] nvarchar(50) NOT NULL, [TargetItemID] uniqueidentifier NOT NULL, [TargetLanguage] nvarchar(50) NOT NULL, [TargetPath] ntext NOT NULL, [TargetVersion] int NOT NULL)
GO
INSERT INTO [Items] ([ID], [Name], [TemplateID], [MasterID], [ParentID], [Created], [Updated])
SELECT [ID], [Name], [TemplateID], [MasterID], [ParentID], [Created], [Updated] FROM [ItemsOld]
GO
INSERT INTO [SharedFields] ([Id], [ItemId], [FieldId], [Value], [Created], [Updated])
SELECT [Id], [ItemId], [FieldId], [Value], [Created], [Updated] FROM [SharedFieldsOld]
GO
INSERT INTO [UnversionedFields] ([Id], [ItemId], [Language], [FieldId], [Value], [Created], [Updated])
SELECT [Id], [ItemId], [Language], [FieldId], [Value], [Created], [Updated] FROM [UnversionedFieldsOld]
GO
INSERT INTO [VersionedFields] ([Id], [ItemId], [Language], [Version], [FieldId], [Value], [Created], [Updated])
SELECT [Id], [ItemId], [Language], [Version], [FieldId], [Value], [Created], [Updated] FROM [VersionedFieldsOld]
GO
