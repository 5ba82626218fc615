CREATE TABLE [Items] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(256) NOT NULL, [TemplateID] uniqueidentifier NOT NULL, [MasterID] uniqueidentifier NOT NULL, [ParentID] uniqueidentifier NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [SharedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [UnversionedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [VersionedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [ArchivedItems] ([RowId] uniqueidentifier NOT NULL PRIMARY KEY, [ArchivalId] uniqueidentifier NOT NULL, [ItemId] uniqueidentifier NOT NULL, [Name] nvarchar(256) NOT NULL, [TemplateID] uniqueidentifier NOT NULL, [MasterID] uniqueidentifier NOT NULL, [ParentID] uniqueidentifier NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [ArchivedFields] ([RowId] uniqueidentifier NOT NULL PRIMARY KEY, [ArchivalId] uniqueidentifier NOT NULL, [SharingType] nvarchar(50) NOT NULL, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [Archive] ([ArchivalId] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [ParentId] uniqueidentifier NOT NULL, [Name] nvarchar(256) NOT NULL, [OriginalLocation] ntext NOT NULL, [ArchiveDate] datetime NOT NULL, [ArchivedBy] nvarchar(50) NOT NULL, [ArchiveName] nvarchar(50) NOT NULL)
GO
CREATE TABLE [Blobs] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [BlobId] uniqueidentifier NOT NULL, [Index] int NOT NULL, [Data] image NOT NULL, [Created] datetime NOT NULL)
GO
CREATE TABLE [Properties] ([Key] nvarchar(256) NOT NULL PRIMARY KEY, [Value] ntext NOT NULL)
GO
CREATE TABLE [PublishQueue] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [ItemID] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [Action] nvarchar(50) NOT NULL, [Date] datetime NOT NULL, [Index] int IDENTITY(1,1) NOT NULL)
GO
CREATE TABLE [ClientData] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [SessionKey] nvarchar(50) NOT NULL, [Data] ntext NOT NULL, [Accessed] datetime NOT NULL)
GO
CREATE TABLE [IDTable] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [Prefix] nvarchar(255) NOT NULL, [Key] nvarchar(255) NOT NULL, [ParentID] uniqueidentifier NOT NULL, [CustomData] ntext NOT NULL)
GO
CREATE TABLE [Tasks] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [NextRun] datetime NOT NULL, [taskType] ntext NOT NULL, [Parameters] ntext NOT NULL, [Recurrence] ntext NOT NULL, [ItemID] uniqueidentifier NOT NULL, [Database] nvarchar(50) NOT NULL, [Pending] bit NOT NULL, [Disabled] bit NOT NULL, [InstanceName] nvarchar(128) NULL)
GO
CREATE TABLE [Links] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [SourceDatabase] nvarchar(50) NOT NULL, [SourceItemID] uniqueidentifier NOT NULL, [SourceLanguage] nvarchar(50) NOT NULL, [SourceVersion] int NOT NULL, [SourceFieldID] uniqueidentifier NOT NULL, [TargetDatabase] nvarchar(50) NOT NULL, [TargetItemID] uniqueidentifier NOT NULL, [TargetLanguage] nvarchar(50) NOT NULL, [TargetPath] ntext NOT NULL, [TargetVersion] int NOT NULL)
GO
CREATE TABLE [Shadows] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [ProxyID] uniqueidentifier NOT NULL, [TargetID] uniqueidentifier NOT NULL, [TargetDatabase] nvarchar(50) NOT NULL)
GO
CREATE TABLE [WorkflowHistory] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [ItemID] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [OldState] nvarchar(50) NOT NULL, [NewState] nvarchar(50) NOT NULL, [Text] ntext NOT NULL, [User] nvarchar(50) NOT NULL, [Date] datetime NOT NULL, [Sequence] int IDENTITY(1,1) NOT NULL)
GO
CREATE TABLE [History] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Category] nvarchar(50) NOT NULL, [Action] nvarchar(50) NOT NULL, [ItemId] uniqueidentifier NOT NULL, [ItemLanguage] nvarchar(50) NOT NULL, [ItemVersion] int NOT NULL, [ItemPath] ntext NOT NULL, [UserName] nvarchar(250) NOT NULL, [TaskStack] ntext NULL, [AdditionalInfo] ntext NOT NULL, [Created] datetime NOT NULL)
GO
CREATE TABLE [EventQueue] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [EventType] nvarchar(256) NOT NULL, [InstanceType] nvarchar(256) NOT NULL, [EventData] ntext NOT NULL, [InstanceName] nvarchar(128) NOT NULL, [RaiseLocally] int NOT NULL, [RaiseGlobally] int NOT NULL, [UserName] nvarchar(128) NOT NULL, [Stamp] timestamp NOT NULL, [Created] datetime NOT NULL)
GO
