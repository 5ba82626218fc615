SELECT [_id_] FROM [_table_] WHERE [_id_] > @LastId _condition_ ORDER BY [_id_] LIMIT _pageSize_
