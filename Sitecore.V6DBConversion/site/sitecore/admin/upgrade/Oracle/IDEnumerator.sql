SELECT "_id_" FROM (SELECT "_id_" FROM "_table_" WHERE "_id_" > :LastId _condition_ ORDER BY "_id_") WHERE ROWNUM <= _pageSize_
