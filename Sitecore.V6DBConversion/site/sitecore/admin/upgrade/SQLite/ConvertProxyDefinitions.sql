-- The proxy template's fields get their v6 field types (the 5.x tables, before the IDs are converted).
UPDATE [SharedFields] SET [Value] = CASE [ItemId] WHEN @excludeSubitemsFieldID THEN 'Checkbox' WHEN @proxyTypeFieldID THEN 'Droplist' ELSE 'Droptree' END
WHERE [FieldId] = @fieldTypeFieldID AND [ItemId] IN (@excludeSubitemsFieldID, @proxyTypeFieldID, @sourceItemFieldID)
