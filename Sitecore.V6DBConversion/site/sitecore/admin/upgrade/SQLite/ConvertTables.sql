-- Keeps the 5.x tables as <T>Old, creates the v6 tables and copies the rows, each ID through [IDConversion] (its text
-- to its 16 bytes).
ALTER TABLE [Items] RENAME TO [ItemsOld];
ALTER TABLE [SharedFields] RENAME TO [SharedFieldsOld];
ALTER TABLE [UnversionedFields] RENAME TO [UnversionedFieldsOld];
ALTER TABLE [VersionedFields] RENAME TO [VersionedFieldsOld];
CREATE TABLE [Items] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(256) NOT NULL, [TemplateID] uniqueidentifier NOT NULL, [MasterID] uniqueidentifier NOT NULL, [ParentID] uniqueidentifier NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL);
CREATE TABLE [SharedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL);
CREATE TABLE [UnversionedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL);
CREATE TABLE [VersionedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL);
CREATE TABLE [Blobs] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [BlobId] uniqueidentifier NOT NULL, [Index] int NOT NULL, [Data] image NOT NULL, [Created] datetime NOT NULL);
CREATE TABLE [Archive] ([ArchivalId] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [ParentId] uniqueidentifier NOT NULL, [Name] nvarchar(256) NOT NULL, [OriginalLocation] ntext NOT NULL, [ArchiveDate] datetime NOT NULL, [ArchivedBy] nvarchar(50) NOT NULL, [ArchiveName] nvarchar(50) NOT NULL);
CREATE TABLE [ArchivedItems] ([RowId] uniqueidentifier NOT NULL PRIMARY KEY, [ArchivalId] uniqueidentifier NOT NULL, [ItemId] uniqueidentifier NOT NULL, [Name] nvarchar(256) NOT NULL, [TemplateID] uniqueidentifier NOT NULL, [MasterID] uniqueidentifier NOT NULL, [ParentID] uniqueidentifier NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL);
CREATE TABLE [ArchivedFields] ([RowId] uniqueidentifier NOT NULL PRIMARY KEY, [ArchivalId] uniqueidentifier NOT NULL, [SharingType] nvarchar(50) NOT NULL, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL);
CREATE TABLE [EventQueue] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [EventType] nvarchar(256) NOT NULL, [InstanceType] nvarchar(256) NOT NULL, [EventData] ntext NOT NULL, [InstanceName] nvarchar(128) NOT NULL, [RaiseLocally] int NOT NULL, [RaiseGlobally] int NOT NULL, [UserName] nvarchar(128) NOT NULL, [Stamp] bigint NOT NULL, [Created] datetime NOT NULL);
CREATE TABLE [Shadows] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [ProxyID] uniqueidentifier NOT NULL, [TargetID] uniqueidentifier NOT NULL, [TargetDatabase] nvarchar(50) NOT NULL);
CREATE TABLE [Links] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [SourceDatabase] nvarchar(50) NOT NULL, [SourceItemID] uniqueidentifier NOT NULL, [SourceLanguage] nvarchar(50) NOT NULL, [SourceVersion] int NOT NULL, [SourceFieldID] uniqueidentifier NOT NULL, [TargetDatabase] nvarchar(50) NOT NULL, [TargetItemID] uniqueidentifier NOT NULL, [TargetLanguage] nvarchar(50) NOT NULL, [TargetPath] ntext NOT NULL, [TargetVersion] int NOT NULL);
INSERT INTO [Items] ([ID], [Name], [TemplateID], [MasterID], [ParentID], [Created], [Updated])
SELECT join0.[NewId], [Name], join2.[NewId], join3.[NewId], join4.[NewId], [Created], [Updated]
FROM [ItemsOld]
INNER JOIN [IDConversion] AS join0 ON join0.[OldId] = [ItemsOld].[ID]
INNER JOIN [IDConversion] AS join2 ON join2.[OldId] = [ItemsOld].[TemplateID]
INNER JOIN [IDConversion] AS join3 ON join3.[OldId] = [ItemsOld].[MasterID]
INNER JOIN [IDConversion] AS join4 ON join4.[OldId] = [ItemsOld].[ParentID];
INSERT INTO [SharedFields] ([Id], [ItemId], [FieldId], [Value], [Created], [Updated])
SELECT join0.[NewId], join1.[NewId], join2.[NewId], [Value], [Created], [Updated]
FROM [SharedFieldsOld]
INNER JOIN [IDConversion] AS join0 ON join0.[OldId] = [SharedFieldsOld].[Id]
INNER JOIN [IDConversion] AS join1 ON join1.[OldId] = [SharedFieldsOld].[ItemId]
INNER JOIN [IDConversion] AS join2 ON join2.[OldId] = [SharedFieldsOld].[FieldId];
INSERT INTO [UnversionedFields] ([Id], [ItemId], [Language], [FieldId], [Value], [Created], [Updated])
SELECT join0.[NewId], join1.[NewId], [Language], join3.[NewId], [Value], [Created], [Updated]
FROM [UnversionedFieldsOld]
INNER JOIN [IDConversion] AS join0 ON join0.[OldId] = [UnversionedFieldsOld].[Id]
INNER JOIN [IDConversion] AS join1 ON join1.[OldId] = [UnversionedFieldsOld].[ItemId]
INNER JOIN [IDConversion] AS join3 ON join3.[OldId] = [UnversionedFieldsOld].[FieldId];
INSERT INTO [VersionedFields] ([Id], [ItemId], [Language], [Version], [FieldId], [Value], [Created], [Updated])
SELECT join0.[NewId], join1.[NewId], [Language], [Version], join4.[NewId], [Value], [Created], [Updated]
FROM [VersionedFieldsOld]
INNER JOIN [IDConversion] AS join0 ON join0.[OldId] = [VersionedFieldsOld].[Id]
INNER JOIN [IDConversion] AS join1 ON join1.[OldId] = [VersionedFieldsOld].[ItemId]
INNER JOIN [IDConversion] AS join4 ON join4.[OldId] = [VersionedFieldsOld].[FieldId]
