-- Rows of _table_ holding a value of an attachment field (base64 text): their ID and length in characters.
SELECT [Id], DATALENGTH([Value]) / 2 FROM [_table_]
WHERE [FieldId] IN (SELECT [ItemId] FROM [SharedFieldsOld] WHERE [FieldId] = 'AB162CC0-DC80-4ABF-8871-998EE5D7BA32' AND LOWER(CAST([Value] AS nvarchar(max))) = 'attachment')
  AND DATALENGTH([Value]) > 0
