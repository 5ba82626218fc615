-- Rows of _table_ holding a value of an attachment field (base64 text): their ID and length.
SELECT "Id", LENGTH("Value") FROM "_table_"
WHERE "FieldId" IN (SELECT "ItemId" FROM "SharedFieldsOld" WHERE "FieldId" = 'C02C16AB80DCBF4A8871998EE5D7BA32' AND LOWER("Value") LIKE 'attachment')
  AND LENGTH("Value") > 0
