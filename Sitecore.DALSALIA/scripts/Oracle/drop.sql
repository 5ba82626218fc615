-- Drops the target schema with everything in it (run as SYSTEM; ORA-01918, no such user, is ignored by the provider).
DROP USER {USER} CASCADE
;
