-- The CMS tables with the names and columns of the other vendors' scripts, quoted to keep their case. GUIDs are
-- 32-character strings, booleans NUMBER(1); Oracle keeps '' as NULL, so the string columns take NULL.
CREATE TABLE "Items" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "Name" NVARCHAR2(256), "TemplateID" CHAR(32) NOT NULL, "MasterID" CHAR(32) NOT NULL, "ParentID" CHAR(32) NOT NULL, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
;
CREATE TABLE "SharedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
;
CREATE TABLE "UnversionedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
;
CREATE TABLE "VersionedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "Version" NUMBER(10) NOT NULL, "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
;
CREATE TABLE "ArchivedItems" ("RowId" CHAR(32) NOT NULL PRIMARY KEY, "ArchivalId" CHAR(32) NOT NULL, "ItemId" CHAR(32) NOT NULL, "Name" NVARCHAR2(256), "TemplateID" CHAR(32) NOT NULL, "MasterID" CHAR(32) NOT NULL, "ParentID" CHAR(32) NOT NULL, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
;
CREATE TABLE "ArchivedFields" ("RowId" CHAR(32) NOT NULL PRIMARY KEY, "ArchivalId" CHAR(32) NOT NULL, "SharingType" NVARCHAR2(50), "ItemId" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "Version" NUMBER(10) NOT NULL, "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
;
CREATE TABLE "Archive" ("ArchivalId" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "ParentId" CHAR(32) NOT NULL, "Name" NVARCHAR2(256), "OriginalLocation" NCLOB, "ArchiveDate" TIMESTAMP NOT NULL, "ArchivedBy" NVARCHAR2(50), "ArchiveName" NVARCHAR2(50))
;
CREATE TABLE "Blobs" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "BlobId" CHAR(32) NOT NULL, "Index" NUMBER(10) NOT NULL, "Data" BLOB NOT NULL, "Created" TIMESTAMP NOT NULL)
;
CREATE TABLE "Properties" ("Key" NVARCHAR2(256) NOT NULL PRIMARY KEY, "Value" NCLOB)
;
CREATE TABLE "PublishQueue" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "ItemID" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "Version" NUMBER(10) NOT NULL, "Action" NVARCHAR2(50), "Date" TIMESTAMP NOT NULL, "Index" NUMBER(10) NOT NULL)
;
CREATE TABLE "ClientData" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "SessionKey" NVARCHAR2(50), "Data" NCLOB, "Accessed" TIMESTAMP NOT NULL)
;
CREATE TABLE "IDTable" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "Prefix" NVARCHAR2(255), "Key" NVARCHAR2(255), "ParentID" CHAR(32) NOT NULL, "CustomData" NCLOB)
;
CREATE TABLE "Tasks" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "NextRun" TIMESTAMP NOT NULL, "taskType" NCLOB, "Parameters" NCLOB, "Recurrence" NCLOB, "ItemID" CHAR(32) NOT NULL, "Database" NVARCHAR2(50), "Pending" NUMBER(1) NOT NULL, "Disabled" NUMBER(1) NOT NULL, "InstanceName" NVARCHAR2(128))
;
CREATE TABLE "Links" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "SourceDatabase" NVARCHAR2(50), "SourceItemID" CHAR(32) NOT NULL, "SourceLanguage" NVARCHAR2(50), "SourceVersion" NUMBER(10) NOT NULL, "SourceFieldID" CHAR(32) NOT NULL, "TargetDatabase" NVARCHAR2(50), "TargetItemID" CHAR(32) NOT NULL, "TargetLanguage" NVARCHAR2(50), "TargetPath" NCLOB, "TargetVersion" NUMBER(10) NOT NULL)
;
CREATE TABLE "Shadows" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "ProxyID" CHAR(32) NOT NULL, "TargetID" CHAR(32) NOT NULL, "TargetDatabase" NVARCHAR2(50))
;
CREATE TABLE "WorkflowHistory" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "ItemID" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "Version" NUMBER(10) NOT NULL, "OldState" NVARCHAR2(50), "NewState" NVARCHAR2(50), "Text" NCLOB, "User" NVARCHAR2(50), "Date" TIMESTAMP NOT NULL, "Sequence" NUMBER(10) NOT NULL)
;
CREATE TABLE "History" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "Category" NVARCHAR2(50), "Action" NVARCHAR2(50), "ItemId" CHAR(32) NOT NULL, "ItemLanguage" NVARCHAR2(50), "ItemVersion" NUMBER(10) NOT NULL, "ItemPath" NCLOB, "UserName" NVARCHAR2(250), "TaskStack" NCLOB, "AdditionalInfo" NCLOB, "Created" TIMESTAMP NOT NULL)
;
CREATE TABLE "EventQueue" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "EventType" NVARCHAR2(256), "InstanceType" NVARCHAR2(256), "EventData" NCLOB, "InstanceName" NVARCHAR2(128), "RaiseLocally" NUMBER(10) NOT NULL, "RaiseGlobally" NUMBER(10) NOT NULL, "UserName" NVARCHAR2(128), "Stamp" NUMBER(19) NOT NULL, "Created" TIMESTAMP NOT NULL)
;
-- The columns the provider never writes are numbered by a sequence, as an identity or rowversion column would be.
CREATE SEQUENCE "SEQ_PublishQueue" START WITH 1 INCREMENT BY 1 NOCACHE
;
CREATE OR REPLACE TRIGGER "TRG_PublishQueue" BEFORE INSERT ON "PublishQueue" FOR EACH ROW
BEGIN
  SELECT "SEQ_PublishQueue".NEXTVAL INTO :new."Index" FROM dual;
END;
/
CREATE SEQUENCE "SEQ_WorkflowHistory" START WITH 1 INCREMENT BY 1 NOCACHE
;
CREATE OR REPLACE TRIGGER "TRG_WorkflowHistory" BEFORE INSERT ON "WorkflowHistory" FOR EACH ROW
BEGIN
  SELECT "SEQ_WorkflowHistory".NEXTVAL INTO :new."Sequence" FROM dual;
END;
/
CREATE SEQUENCE "SEQ_EventQueue" START WITH 1 INCREMENT BY 1 NOCACHE
;
CREATE OR REPLACE TRIGGER "TRG_EventQueue" BEFORE INSERT ON "EventQueue" FOR EACH ROW
BEGIN
  SELECT "SEQ_EventQueue".NEXTVAL INTO :new."Stamp" FROM dual;
END;
/
