-- The v6 column the provider never writes is numbered by a sequence.
CREATE SEQUENCE "SEQ_EventQueue" START WITH 1 INCREMENT BY 1 NOCACHE
/
CREATE OR REPLACE TRIGGER "TRG_EventQueue" BEFORE INSERT ON "EventQueue" FOR EACH ROW
BEGIN
  SELECT "SEQ_EventQueue".NEXTVAL INTO :new."Stamp" FROM dual;
END;
