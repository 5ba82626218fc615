-- Tables of the MySQL data provider and the MySQL IDTable (011). Columns as in the CMS host's v6 tables where they
-- match (items as Items, fields as VersionedFields, publishqueue as PublishQueue); properties, idtable and versions
-- have the columns the provider's SQL names. IDs of items are kept as 36-character guids, IDTable IDs as "{GUID}".
CREATE TABLE items (ID CHAR(36) NOT NULL PRIMARY KEY, Name VARCHAR(256) NOT NULL, TemplateID CHAR(36) NOT NULL, MasterID CHAR(36) NOT NULL, ParentID CHAR(36) NOT NULL, Created DATETIME NOT NULL, Updated DATETIME NOT NULL, KEY (ParentID), KEY (Name), KEY (TemplateID));

-- Every field value, shared and unversioned ones included, is kept with the language and version it was written in.
CREATE TABLE fields (Id CHAR(36) NOT NULL PRIMARY KEY, ItemId CHAR(36) NOT NULL, Language VARCHAR(50) NOT NULL, Version INT NOT NULL, FieldId CHAR(36) NOT NULL, Value LONGTEXT NOT NULL, Created DATETIME NOT NULL, Updated DATETIME NOT NULL, UNIQUE KEY (ItemId, Language, Version, FieldId), KEY (FieldId));

CREATE TABLE versions (ID CHAR(36) NOT NULL PRIMARY KEY, ItemID CHAR(36) NOT NULL, Language VARCHAR(50) NOT NULL, Version INT NOT NULL, Created DATETIME NOT NULL, Modified DATETIME NOT NULL, UNIQUE KEY (ItemID, Language, Version));

CREATE TABLE properties (Name VARCHAR(256) NOT NULL PRIMARY KEY, Value LONGTEXT NOT NULL);

CREATE TABLE publishqueue (ID CHAR(36) NOT NULL PRIMARY KEY, ItemID CHAR(36) NOT NULL, Language VARCHAR(50) NOT NULL, Version INT NOT NULL, Action VARCHAR(50) NOT NULL, Date DATETIME NOT NULL, `Index` INT NOT NULL AUTO_INCREMENT UNIQUE, KEY (Date));

CREATE TABLE idtable (Prefix VARCHAR(255) NOT NULL, EntryKey VARCHAR(255) NOT NULL, EntryID VARCHAR(38) NOT NULL, ParentID VARCHAR(38) NOT NULL, CustomData LONGTEXT NOT NULL, KEY (Prefix, EntryKey), KEY (Prefix, EntryID));
