-- The Oracle schema MoveData copies one database into; it creates none. Run once per database with {USER} = the schema
-- prefix and the database name (archive as arc, recyclebin as recbin): up to CONNECT as SYSTEM, then as the new user, whose
-- password is its name, as MoveData assumes. Tables and columns as MoveData writes them: names unquoted (upper case), but
-- Date, Index and User quoted; GUIDs as 32 hex digits, dates as text in the session's NLS_TIMESTAMP_FORMAT, bits as
-- 'True'/'False'; a fields table's value in nValue, or, over 2000 characters, in Value with nValue '(BLOB)'.
CREATE USER {USER} IDENTIFIED BY {USER}
;
GRANT CONNECT, RESOURCE TO {USER}
;
CONNECT {USER}/{USER}
;
CREATE TABLE versionedfields (Id CHAR(32), ItemId CHAR(32), Language NVARCHAR2(50), Version NUMBER(10), FieldId CHAR(32), Value NCLOB, nValue NVARCHAR2(2000), Created TIMESTAMP, Updated TIMESTAMP)
;
CREATE TABLE sharedfields (Id CHAR(32), ItemId CHAR(32), FieldId CHAR(32), Value NCLOB, nValue NVARCHAR2(2000), Created TIMESTAMP, Updated TIMESTAMP)
;
CREATE TABLE unversionedfields (Id CHAR(32), ItemId CHAR(32), Language NVARCHAR2(50), FieldId CHAR(32), Value NCLOB, nValue NVARCHAR2(2000), Created TIMESTAMP, Updated TIMESTAMP)
;
CREATE TABLE publishqueue (ID CHAR(32), ItemID CHAR(32), Language NVARCHAR2(50), Version NUMBER(10), Action NVARCHAR2(50), "Date" TIMESTAMP, "Index" NUMBER(10))
;
CREATE TABLE items (ID CHAR(32), Name NVARCHAR2(256), TemplateID CHAR(32), MasterID CHAR(32), ParentID CHAR(32), Created TIMESTAMP, Updated TIMESTAMP)
;
CREATE TABLE clientdata (ID CHAR(32), SessionKey NVARCHAR2(50), Data NCLOB, Accessed TIMESTAMP)
;
CREATE TABLE idtable (ID CHAR(32), Prefix NVARCHAR2(255), Key NVARCHAR2(255), ParentID CHAR(32), CustomData NCLOB)
;
CREATE TABLE properties (Key NVARCHAR2(256), Value NCLOB)
;
CREATE TABLE tasks (ID CHAR(32), NextRun TIMESTAMP, taskType NCLOB, Parameters NCLOB, Recurrence NCLOB, ItemID CHAR(32), Database NVARCHAR2(50), Pending NVARCHAR2(5), Disabled NVARCHAR2(5), InstanceName NVARCHAR2(128))
;
CREATE TABLE links (ID CHAR(32), SourceDatabase NVARCHAR2(50), SourceItemID CHAR(32), SourceLanguage NVARCHAR2(50), SourceVersion NUMBER(10), SourceFieldID CHAR(32), TargetDatabase NVARCHAR2(50), TargetItemID CHAR(32), TargetLanguage NVARCHAR2(50), TargetPath NCLOB, TargetVersion NUMBER(10))
;
CREATE TABLE shadows (ID CHAR(32), ProxyID CHAR(32), TargetID CHAR(32), TargetDatabase NVARCHAR2(50))
;
CREATE TABLE workflowhistory (ID CHAR(32), ItemID CHAR(32), Language NVARCHAR2(50), Version NUMBER(10), OldState NVARCHAR2(50), NewState NVARCHAR2(50), Text NCLOB, "User" NVARCHAR2(50), "Date" TIMESTAMP, Sequence NUMBER(10))
;
CREATE TABLE history (Id CHAR(32), Category NVARCHAR2(50), Action NVARCHAR2(50), ItemId CHAR(32), ItemLanguage NVARCHAR2(50), ItemVersion NUMBER(10), ItemPath NCLOB, UserName NVARCHAR2(250), TaskStack NCLOB, AdditionalInfo NCLOB, Created TIMESTAMP)
;
