-- len characters of a base64 value from position (1 for the first), the row found by its new ID.
SELECT SUBSTR([Value], @position, @len) FROM [_table_] WHERE [Id] = (SELECT [OldId] FROM [IDConversion] WHERE [NewId] = @id)
