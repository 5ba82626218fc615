-- len characters of a base64 value from position (1 for the first).
SELECT SUBSTRING([Value], @position, @len) FROM [_table_] WHERE [Id] = @id
