DROP TABLE [ItemsOld];
DROP TABLE [SharedFieldsOld];
DROP TABLE [UnversionedFieldsOld];
DROP TABLE [VersionedFieldsOld];
DROP TABLE [IDConversion]
