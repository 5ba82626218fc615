-- Creates the target schema's user with the password of the target connection string (run as SYSTEM).
CREATE USER {USER}
IDENTIFIED BY "{PASSWORD}"
DEFAULT TABLESPACE {TBS}
QUOTA UNLIMITED ON {TBS}
;
