-- Gives the user the predefined roles to log on and to create its tables, sequences and triggers (run as SYSTEM).
-- A role of its own would outlive DROP USER ... CASCADE and make the next run fail.
GRANT CONNECT, RESOURCE TO {USER}
;
