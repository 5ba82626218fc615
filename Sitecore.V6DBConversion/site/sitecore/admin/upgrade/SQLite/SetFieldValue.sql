UPDATE [_table_] SET [Value] = @Value WHERE [_id_] = @Id
