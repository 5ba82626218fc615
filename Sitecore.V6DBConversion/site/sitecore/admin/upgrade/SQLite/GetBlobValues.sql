-- Rows of _table_ holding a value of an attachment field (base64 text): their ID and length.
SELECT [Id], LENGTH([Value]) FROM [_table_]
WHERE [FieldId] IN (SELECT [ItemId] FROM [SharedFieldsOld] WHERE [FieldId] = 'ab162cc0-dc80-4abf-8871-998ee5d7ba32' AND LOWER([Value]) = 'attachment')
  AND LENGTH([Value]) > 0
