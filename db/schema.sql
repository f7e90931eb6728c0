-- Schema of the ERP database (plainest working form of the tables, views, generators and
-- procedures that the code names).
SET TERM ^ ;
SET TERM ; ^
