-- The analytics (OMS) schema: upper-case names, as the provider's analytics wild card writes them; GUIDs as 36-character
-- strings. Only the table the provider detects an analytics database by.
CREATE TABLE VISITS (VISITID CHAR(36) NOT NULL PRIMARY KEY, VISITORID CHAR(36) NOT NULL, STARTDATETIME TIMESTAMP NOT NULL)
;
