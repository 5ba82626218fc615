-- The tables of a schema of the old (5.x) layout on Oracle (load.csx fills them from the SQLite database).
CREATE TABLE "Items" ("ID" CHAR(32) NOT NULL PRIMARY KEY, "Name" NVARCHAR2(256), "TemplateID" CHAR(32) NOT NULL, "MasterID" CHAR(32) NOT NULL, "ParentID" CHAR(32) NOT NULL, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "SharedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "UnversionedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "VersionedFields" ("Id" CHAR(32) NOT NULL PRIMARY KEY, "ItemId" CHAR(32) NOT NULL, "Language" NVARCHAR2(50), "Version" NUMBER(10) NOT NULL, "FieldId" CHAR(32) NOT NULL, "Value" NCLOB, "Created" TIMESTAMP NOT NULL, "Updated" TIMESTAMP NOT NULL)
/
CREATE TABLE "Properties" ("Key" NVARCHAR2(256) NOT NULL PRIMARY KEY, "Value" NCLOB)
