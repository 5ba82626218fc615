-- A database of the old (5.x) layout: items and properties, and no v6 field tables; IDs as text.
CREATE TABLE [Items] ([ID] nvarchar(38) NOT NULL PRIMARY KEY, [Name] nvarchar(256) NOT NULL, [TemplateID] nvarchar(38) NOT NULL, [MasterID] nvarchar(38) NOT NULL, [ParentID] nvarchar(38) NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL);
CREATE TABLE [Properties] ([Key] nvarchar(256) NOT NULL PRIMARY KEY, [Value] ntext NOT NULL);
INSERT INTO [Items] VALUES ('{b2f3c1d4-8e6a-4f1b-9c2d-7a5e3f1b0c11}', 'sitecore', '{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}', '{00000000-0000-0000-0000-000000000000}', '{00000000-0000-0000-0000-000000000000}', '2005-01-01 00:00:00', '2005-01-01 00:00:00');
