DROP TABLE [ItemsOld]
GO
DROP TABLE [SharedFieldsOld]
GO
DROP TABLE [UnversionedFieldsOld]
GO
DROP TABLE [VersionedFieldsOld]
GO
