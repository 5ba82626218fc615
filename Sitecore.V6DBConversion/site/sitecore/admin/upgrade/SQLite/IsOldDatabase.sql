SELECT CASE WHEN EXISTS (SELECT 1 FROM [sqlite_master] WHERE [type] = 'table' AND [name] = 'Blobs') THEN 0 ELSE 1 END
