CREATE PROCEDURE p_SetProperty(p_name varchar(256), p_value longtext)
BEGIN
  delete from properties where `Key` = p_name;
  insert into properties (`Key`, `Value`) values (p_name, p_value);
END
DROP PROCEDURE IF EXISTS p_RemoveProperty
CREATE PROCEDURE p_RemoveProperty(p_name varchar(256), p_isPrefix int)
BEGIN
  if p_isPrefix = 1 then
    delete from properties where `Key` like concat(p_name, '%');
  else
    delete from properties where `Key` = p_name;
  end if;
END
DROP PROCEDURE IF EXISTS p_DeleteField
CREATE PROCEDURE p_DeleteField(p_itemID char(36), p_language varchar(50), p_version int, p_fieldID char(36))
BEGIN
  delete from versionedfields where ItemId = p_itemID and `Language` = p_language and `Version` = p_version and FieldId = p_fieldID;
END
DROP PROCEDURE IF EXISTS p_WriteField
CREATE PROCEDURE p_WriteField(p_itemID char(36), p_language varchar(50), p_version int, p_fieldID char(36), p_value longtext, p_now datetime)
BEGIN
  delete from versionedfields where ItemId = p_itemID and `Language` = p_language and `Version` = p_version and FieldId = p_fieldID;
  insert into versionedfields (ItemId, `Language`, `Version`, FieldId, `Value`, Created, Updated) values (p_itemID, p_language, p_version, p_fieldID, p_value, p_now, p_now);
END
