-- Stored procedures of the MySQL data provider (011): MySql5DataProvider calls them; for MySql4DataProvider the
-- EmulationProcedureAdapter runs each body as plain SQL, so a body is plain statements only (no variables, no flow
-- control) and a procedure's header stays on one line. Parameters bind by position.
DELIMITER $$

CREATE PROCEDURE sc_CreateItem(IN vItemID CHAR(36), IN vName VARCHAR(256), IN vTemplateID CHAR(36), IN vMasterID CHAR(36), IN vParentID CHAR(36), IN vCreated DATETIME, IN vUpdated DATETIME)
INSERT INTO items (ID, Name, TemplateID, MasterID, ParentID, Created, Updated) VALUES (vItemID, vName, vTemplateID, vMasterID, vParentID, vCreated, vUpdated)$$

CREATE PROCEDURE sc_GetItemDefinition(IN vItemID CHAR(36))
SELECT Name, TemplateID, MasterID FROM items WHERE ID = vItemID$$

CREATE PROCEDURE sc_UpdateItemDefinition(IN vItemID CHAR(36), IN vName VARCHAR(256), IN vTemplateID CHAR(36), IN vMasterID CHAR(36), IN vUpdated DATETIME)
UPDATE items SET Name = vName, TemplateID = vTemplateID, MasterID = vMasterID, Updated = vUpdated WHERE ID = vItemID$$

CREATE PROCEDURE sc_MoveItem(IN vItemID CHAR(36), IN vParentID CHAR(36), IN vUpdated DATETIME)
UPDATE items SET ParentID = vParentID, Updated = vUpdated WHERE ID = vItemID$$

-- Copies the item (not its children) with its versions and fields.
CREATE PROCEDURE sc_CopyItem(IN vItemID CHAR(36), IN vParentID CHAR(36), IN vName VARCHAR(256), IN vCopyID CHAR(36), IN vCreated DATETIME)
BEGIN
INSERT INTO items (ID, Name, TemplateID, MasterID, ParentID, Created, Updated) SELECT vCopyID, vName, TemplateID, MasterID, vParentID, vCreated, vCreated FROM items WHERE ID = vItemID;
INSERT INTO versions (ID, ItemID, Language, Version, Created, Modified) SELECT UUID(), vCopyID, Language, Version, vCreated, vCreated FROM versions WHERE ItemID = vItemID;
INSERT INTO fields (Id, ItemId, Language, Version, FieldId, Value, Created, Updated) SELECT UUID(), vCopyID, Language, Version, FieldId, Value, vCreated, vCreated FROM fields WHERE ItemId = vItemID;
END$$

-- Deletes the item and its descendants, with their versions and fields.
CREATE PROCEDURE sc_DeleteItem(IN vItemID CHAR(36))
DELETE i, v, f FROM items i LEFT JOIN versions v ON v.ItemID = i.ID LEFT JOIN fields f ON f.ItemId = i.ID WHERE i.ID IN (WITH RECURSIVE d AS (SELECT vItemID AS ID UNION SELECT c.ID FROM items c JOIN d ON c.ParentID = d.ID) SELECT ID FROM d)$$

CREATE PROCEDURE sc_GetParentID(IN vItemID CHAR(36))
SELECT ParentID FROM items WHERE ID = vItemID$$

CREATE PROCEDURE sc_GetChildIDs(IN vParentID CHAR(36))
SELECT ID FROM items WHERE ParentID = vParentID ORDER BY Name$$

CREATE PROCEDURE sc_SelectIdByName(IN vName VARCHAR(256))
SELECT ID FROM items WHERE Name = vName$$

CREATE PROCEDURE sc_GetItemNameParentID(IN vItemID CHAR(36))
SELECT Name, ParentID FROM items WHERE ID = vItemID$$

CREATE PROCEDURE sc_GetItemsByTemplateID(IN vTemplateID CHAR(36))
SELECT ID, Name, ParentID FROM items WHERE TemplateID = vTemplateID$$

-- The field values of the items based on a template.
CREATE PROCEDURE sc_GetItemsFieldValue(IN vTemplateID CHAR(36))
SELECT f.ItemId, f.FieldId, f.Language, f.Value FROM fields f JOIN items i ON i.ID = f.ItemId WHERE i.TemplateID = vTemplateID$$

-- The values of one field, in every item.
CREATE PROCEDURE sc_GetFieldValues(IN vFieldID CHAR(36))
SELECT ItemId, Value FROM fields WHERE FieldId = vFieldID$$

CREATE PROCEDURE sc_GetItemFields(IN vItemID CHAR(36))
SELECT FieldId, Value, Language, Version FROM fields WHERE ItemId = vItemID ORDER BY Updated$$

CREATE PROCEDURE sc_GetItemVersions(IN vItemID CHAR(36))
SELECT Language, Version FROM versions WHERE ItemID = vItemID ORDER BY Language, Version$$

CREATE PROCEDURE sc_GetLatestVersion(IN vItemID CHAR(36), IN vLanguage VARCHAR(50))
SELECT Language, Version FROM versions WHERE ItemID = vItemID AND Language = vLanguage ORDER BY Version DESC LIMIT 1$$

-- Adds version max+1 of the language, with the fields of the base version; gives its number.
CREATE PROCEDURE sc_AddVersion(IN vItemID CHAR(36), IN vLanguage VARCHAR(50), IN vVersion INT, IN vNewRev VARCHAR(50), IN vCreated DATETIME, IN vNewVersion INT)
BEGIN
INSERT INTO versions (ID, ItemID, Language, Version, Created, Modified) SELECT UUID(), vItemID, vLanguage, IFNULL(MAX(Version), 0) + 1, vCreated, vCreated FROM versions WHERE ItemID = vItemID AND Language = vLanguage;
INSERT INTO fields (Id, ItemId, Language, Version, FieldId, Value, Created, Updated) SELECT UUID(), ItemId, Language, (SELECT MAX(Version) FROM versions WHERE ItemID = vItemID AND Language = vLanguage), FieldId, Value, vCreated, vCreated FROM fields WHERE ItemId = vItemID AND Language = vLanguage AND Version = vVersion;
SELECT MAX(Version) FROM versions WHERE ItemID = vItemID AND Language = vLanguage;
END$$

CREATE PROCEDURE sc_RemoveVersion(IN vItemID CHAR(36), IN vLanguage VARCHAR(50), IN vVersion INT, IN vUpdated DATETIME)
BEGIN
DELETE FROM fields WHERE ItemId = vItemID AND Language = vLanguage AND Version = vVersion;
DELETE FROM versions WHERE ItemID = vItemID AND Language = vLanguage AND Version = vVersion;
END$$

-- A field's value kept in one version, read before that version is removed.
CREATE PROCEDURE sc_GetCachableFields(IN vItemID CHAR(36), IN vLanguage VARCHAR(50), IN vVersion INT, IN vFieldID CHAR(36), IN vIsShared INT)
SELECT FieldId, Value, Updated FROM fields WHERE ItemId = vItemID AND Language = vLanguage AND Version = vVersion AND FieldId = vFieldID$$

-- Writes a field of a version, adding the version when it is new.
CREATE PROCEDURE p_WriteField(IN vItemID CHAR(36), IN vLanguage VARCHAR(50), IN vVersion INT, IN vFieldID CHAR(36), IN vValue LONGTEXT, IN vNow DATETIME)
BEGIN
INSERT IGNORE INTO versions (ID, ItemID, Language, Version, Created, Modified) VALUES (UUID(), vItemID, vLanguage, vVersion, vNow, vNow);
INSERT INTO fields (Id, ItemId, Language, Version, FieldId, Value, Created, Updated) VALUES (UUID(), vItemID, vLanguage, vVersion, vFieldID, vValue, vNow, vNow) ON DUPLICATE KEY UPDATE Value = vValue, Updated = vNow;
END$$

-- Writes a field of the version with the given versions.ID.
CREATE PROCEDURE p_UpdateField(IN vFieldID CHAR(36), IN vVersionID CHAR(36), IN vValue LONGTEXT, IN vNow DATETIME)
INSERT INTO fields (Id, ItemId, Language, Version, FieldId, Value, Created, Updated) SELECT UUID(), ItemID, Language, Version, vFieldID, vValue, vNow, vNow FROM versions WHERE ID = vVersionID ON DUPLICATE KEY UPDATE Value = vValue, Updated = vNow$$

CREATE PROCEDURE p_DeleteField(IN vItemID CHAR(36), IN vLanguage VARCHAR(50), IN vVersion INT, IN vFieldID CHAR(36))
DELETE FROM fields WHERE ItemId = vItemID AND Language = vLanguage AND Version = vVersion AND FieldId = vFieldID$$

CREATE PROCEDURE sc_GetProperty(IN vName VARCHAR(256))
SELECT Value FROM properties WHERE Name = vName$$

CREATE PROCEDURE p_SetProperty(IN vName VARCHAR(256), IN vValue LONGTEXT)
INSERT INTO properties (Name, Value) VALUES (vName, vValue) ON DUPLICATE KEY UPDATE Value = vValue$$

-- Removes the property of that name, or (vIsPrefix = 1) every property whose name begins with it.
CREATE PROCEDURE p_RemoveProperty(IN vName VARCHAR(256), IN vIsPrefix INT)
DELETE FROM properties WHERE Name = vName OR (vIsPrefix = 1 AND Name LIKE CONCAT(vName, '%'))$$

CREATE PROCEDURE sc_AddToPublishQueue(IN vItemID CHAR(36), IN vLanguage VARCHAR(50), IN vVersion INT, IN vDate DATETIME, IN vAction VARCHAR(50))
INSERT INTO publishqueue (ID, ItemID, Language, Version, Action, Date) VALUES (UUID(), vItemID, vLanguage, vVersion, vAction, vDate)$$

CREATE PROCEDURE sc_GetPublishQueue(IN vFromDate DATETIME, IN vToDate DATETIME)
SELECT ItemID FROM publishqueue WHERE Date BETWEEN vFromDate AND vToDate ORDER BY Date, `Index`$$

CREATE PROCEDURE sc_CleanupPublishQueue(IN vDate DATETIME)
DELETE FROM publishqueue WHERE Date <= vDate$$

-- The item versions whose workflow-state field holds the state.
CREATE PROCEDURE sc_GetItemsInWorkflowState(IN vFieldID CHAR(36), IN vState LONGTEXT)
SELECT ItemId, Language, Version FROM fields WHERE FieldId = vFieldID AND Value = vState$$

DELIMITER ;
