IF EXISTS (SELECT [name] FROM master..sysdatabases WHERE [name] = N'{DATABASE}')
  DROP DATABASE [{DATABASE}]
GO
