CREATE TABLE [Visits] ([VisitId] uniqueidentifier NOT NULL PRIMARY KEY, [VisitorId] uniqueidentifier NOT NULL, [StartDateTime] datetime NOT NULL, [EndDateTime] datetime NOT NULL, [PageCount] int NOT NULL, [Ip] varbinary(16) NULL, [Referrer] nvarchar(1000) NULL)
GO
