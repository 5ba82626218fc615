-- Keeps the 5.x tables as <T>Old, creates the v6 tables and copies the rows.
ALTER TABLE "Items" RENAME TO "ItemsOld"
/
ALTER TABLE "SharedFields" RENAME TO "SharedFieldsOld"
/
ALTER TABLE "UnversionedFields" RENAME TO "UnversionedFieldsOld"
/
ALTER TABLE "VersionedFields" RENAME TO "VersionedFieldsOld"
/
CREATE TABLE "Items" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "Name" NVARCHAR2(256), "TemplateID" CHAR(32) NOT NULL, "MasterID" CHAR(32) NOT NULL, "ParentID" CHAR(32) NOT NULL, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "SharedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "UnversionedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "VersionedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "Version" NUMBER(10) NOT NULL, "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "Blobs" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "BlobId" CHAR(32) NOT NULL, "Index" NUMBER(10) NOT NULL, "Data" BLOB NOT NULL, "Created" TIMESTAMP NOT NULL)
/
CREATE TABLE "Archive" ("ArchivalId" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "ParentId" CHAR(32) NOT NULL, "Name" NVARCHAR2(256), "OriginalLocation" NCLOB, "ArchiveDate" TIMESTAMP NOT NULL, "ArchivedBy" NVARCHAR2(50), "ArchiveName" NVARCHAR2(50))
/
CREATE TABLE "ArchivedItems" ("RowId" CHAR(32) NOT NULL PRIMARY KEY, "ArchivalId" CHAR(32) NOT NULL, "ItemId" CHAR(32) NOT NULL, "Name" NVARCHAR2(256), "TemplateID" CHAR(32) NOT NULL, "MasterID" CHAR(32) NOT NULL, "ParentID" CHAR(32) NOT NULL, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "ArchivedFields" ("RowId" CHAR(32) NOT NULL PRIMARY KEY, "ArchivalId" CHAR(32) NOT NULL, "SharingType" NVARCHAR2(50), "ItemId" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "Version" NUMBER(10) NOT NULL, "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "EventQueue" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "EventType" NVARCHAR2(256), "InstanceType" NVARCHAR2(256), "EventData" NCLOB, "InstanceName" NVARCHAR2(128), "RaiseLocally" NUMBER(10) NOT NULL, "RaiseGlobally" NUMBER(10) NOT NULL, "UserName" NVARCHAR2(128), "Stamp" NUMBER(19) NOT NULL, "Created" TIMESTAMP NOT NULL)
/
CREATE TABLE "Shadows" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "ProxyID" CHAR(32) NOT NULL, "TargetID" CHAR(32) NOT NULL, "TargetDatabase" NVARCHAR2(50))
/
CREATE TABLE "Links" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "SourceDatabase" NVARCHAR2(50), "SourceItemID" CHAR(32) NOT NULL, "SourceLanguage" NVARCHAR2(50), "SourceVersion" NUMBER(10) NOT NULL, "SourceFieldID" CHAR(32) NOT NULL, "TargetDatabase" NVARCHAR2(50), "TargetItemID" CHAR(32) NOT NULL, "TargetLanguage" NVARCHAR2(50), "TargetPath" NCLOB, "TargetVersion" NUMBER(10) NOT NULL)
/
INSERT INTO "Items" ("ID", "Name", "TemplateID", "MasterID", "ParentID", "Created", "Updated")
SELECT "ID", "Name", "TemplateID", "MasterID", "ParentID", "Created", "Updated" FROM "ItemsOld"
/
INSERT INTO "SharedFields" ("Id", "ItemId", "FieldId", "Value", "Created", "Updated")
SELECT "Id", "ItemId", "FieldId", "Value", "Created", "Updated" FROM "SharedFieldsOld"
/
INSERT INTO "UnversionedFields" ("Id", "ItemId", "Language", "FieldId", "Value", "Created", "Updated")
SELECT "Id", "ItemId", "Language", "FieldId", "Value", "Created", "Updated" FROM "UnversionedFieldsOld"
/
INSERT INTO "VersionedFields" ("Id", "ItemId", "Language", "Version", "FieldId", "Value", "Created", "Updated")
SELECT "Id", "ItemId", "Language", "Version", "FieldId", "Value", "Created", "Updated" FROM "VersionedFieldsOld"
