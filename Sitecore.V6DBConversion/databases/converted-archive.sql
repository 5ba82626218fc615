-- A converted (v6) 5.x archive database (databases.sh makes it, IDs as 16 bytes, when asked with "archive"): its 5.x
-- archive entries (template bf2b8da2-…) under /sitecore/content, each an archived item's XML (the stand-in's item XML),
-- the database it came from, its parent and who archived it; a subitem's entry under its parent's. "Live" names the live
-- database in other case; "oldmaster" is a database name the Transfer archives page maps. The old Folder master is left.
CREATE TEMP TABLE [I] ([ID], [Name], [TemplateID], [ParentID]);
INSERT INTO [I] VALUES
  ('16a00000-0000-0000-0000-000000000001', 'sitecore', 'a87a00b1-e6db-45ab-8b54-636fec3b5523', '00000000-0000-0000-0000-000000000000'),
  ('16a00000-0000-0000-0000-000000000002', 'content', 'a87a00b1-e6db-45ab-8b54-636fec3b5523', '16a00000-0000-0000-0000-000000000001'),
  ('30235f43-6242-4107-87ab-5267e34edf0c', 'Folder', 'a87a00b1-e6db-45ab-8b54-636fec3b5523', '16a00000-0000-0000-0000-000000000001'),
  ('16a00000-0000-0000-0000-000000000003', 'templates', 'a87a00b1-e6db-45ab-8b54-636fec3b5523', '16a00000-0000-0000-0000-000000000001'),
  ('bf2b8da2-3cba-485d-8f85-3788b8afbdbf', 'Archive entry', '142e84fe-8fac-4258-83e4-1775a7e1c8c4', '16a00000-0000-0000-0000-000000000003'),
  ('16a00000-0000-0000-0000-000000000004', 'Data', '2d960576-027a-401b-b8ad-06075c18a8f3', 'bf2b8da2-3cba-485d-8f85-3788b8afbdbf'),
  ('16a00000-0000-0000-0000-000000000005', 'item id', '455a3e98-a627-4b40-8035-e683a0331ac7', '16a00000-0000-0000-0000-000000000004'),
  ('16a00000-0000-0000-0000-000000000006', 'database name', '455a3e98-a627-4b40-8035-e683a0331ac7', '16a00000-0000-0000-0000-000000000004'),
  ('16a00000-0000-0000-0000-000000000007', 'item Xml', '455a3e98-a627-4b40-8035-e683a0331ac7', '16a00000-0000-0000-0000-000000000004'),
  ('16a00000-0000-0000-0000-000000000008', 'Parent ID', '455a3e98-a627-4b40-8035-e683a0331ac7', '16a00000-0000-0000-0000-000000000004'),
  ('16a00000-0000-0000-0000-000000000009', 'User name', '455a3e98-a627-4b40-8035-e683a0331ac7', '16a00000-0000-0000-0000-000000000004'),
  ('16a00000-0000-0000-0000-000000000010', 'Old news', 'bf2b8da2-3cba-485d-8f85-3788b8afbdbf', '16a00000-0000-0000-0000-000000000002'),
  ('16a00000-0000-0000-0000-000000000011', 'Old photo', 'bf2b8da2-3cba-485d-8f85-3788b8afbdbf', '16a00000-0000-0000-0000-000000000010'),
  ('16a00000-0000-0000-0000-000000000012', 'Old event', 'bf2b8da2-3cba-485d-8f85-3788b8afbdbf', '16a00000-0000-0000-0000-000000000002');
INSERT INTO [Items] SELECT [ID], [Name], [TemplateID], X'00000000000000000000000000000000', [ParentID], '2010-01-01', '2010-01-01' FROM [I];
-- Entry, then its item id, database name, item Xml, Parent ID and User name.
CREATE TEMP TABLE [E] ([ItemId], [Id], [Database], [Xml], [Parent], [User]);
INSERT INTO [E] VALUES
  ('16a00000-0000-0000-0000-000000000010', '{16A00000-0000-0000-0000-000000000020}', 'Live', '<item id="{16A00000-0000-0000-0000-000000000020}" name="Old news" tid="{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}"><fields><field id="{16A00000-0000-0000-0000-000000000030}">Archived text</field></fields></item>', '{B2F3C1D4-8E6A-4F1B-9C2D-7A5E3F1B0C11}', 'sitecore\admin'),
  ('16a00000-0000-0000-0000-000000000011', '{16A00000-0000-0000-0000-000000000021}', 'Live', '<item id="{16A00000-0000-0000-0000-000000000021}" name="Old photo" tid="{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}" />', '{16A00000-0000-0000-0000-000000000020}', 'sitecore\admin'),
  ('16a00000-0000-0000-0000-000000000012', '{16A00000-0000-0000-0000-000000000022}', 'oldmaster', '<item id="{16A00000-0000-0000-0000-000000000022}" name="Old event" tid="{A87A00B1-E6DB-45AB-8B54-636FEC3B5523}" />', '{16A00000-0000-0000-0000-000000000099}', 'sitecore\admin');
INSERT INTO [SharedFields] SELECT randomblob(16), [ItemId], '16a00000-0000-0000-0000-000000000005', [Id], '2010-01-01', '2010-01-01' FROM [E]
  UNION ALL SELECT randomblob(16), [ItemId], '16a00000-0000-0000-0000-000000000006', [Database], '2010-01-01', '2010-01-01' FROM [E]
  UNION ALL SELECT randomblob(16), [ItemId], '16a00000-0000-0000-0000-000000000007', [Xml], '2010-01-01', '2010-01-01' FROM [E]
  UNION ALL SELECT randomblob(16), [ItemId], '16a00000-0000-0000-0000-000000000008', [Parent], '2010-01-01', '2010-01-01' FROM [E]
  UNION ALL SELECT randomblob(16), [ItemId], '16a00000-0000-0000-0000-000000000009', [User], '2010-01-01', '2010-01-01' FROM [E];
