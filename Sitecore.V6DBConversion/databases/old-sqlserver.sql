-- The tables of a database of the old (5.x) layout on SQL Server (load.csx fills them from the SQLite one).
CREATE TABLE [Items] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [Name] nvarchar(256) NOT NULL, [TemplateID] uniqueidentifier NOT NULL, [MasterID] uniqueidentifier NOT NULL, [ParentID] uniqueidentifier NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [SharedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [UnversionedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [VersionedFields] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ItemId] uniqueidentifier NOT NULL, [Language] nvarchar(50) NOT NULL, [Version] int NOT NULL, [FieldId] uniqueidentifier NOT NULL, [Value] ntext NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL)
GO
CREATE TABLE [Properties] ([Key] nvarchar(256) NOT NULL PRIMARY KEY, [Value] ntext NOT NULL)
GO
