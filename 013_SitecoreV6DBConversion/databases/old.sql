-- A database of the old (5.x) layout: items, and no v6 field tables; IDs as text.
CREATE TABLE [Items] ([ID] nvarchar(38) NOT NULL PRIMARY KEY, [Name] nvarchar(256) NOT NULL, [TemplateID] nvarchar(38) NOT NULL, [MasterID] nvarchar(38) NOT NULL, [ParentID] nvarchar(38) NOT NULL, [Created] datetime NOT NULL, [Updated] datetime NOT NULL);
INSERT INTO [Items] VALUES ('{11111111-1111-1111-1111-111111111111}', 'sitecore', '{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}', '{00000000-0000-0000-0000-000000000000}', '{00000000-0000-0000-0000-000000000000}', '2005-01-01 00:00:00', '2005-01-01 00:00:00');
