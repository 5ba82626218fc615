-- Nothing to do once the rows are in: schema.sql, security.sql and analytics.sql already made the keys.
GO
