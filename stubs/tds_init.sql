-- Tables the SQL Server stand-in (tds_server.py --init tds_init.sql) starts with:
-- xmlsLog receives XMLSEnviron.WriteLog / WriteCurrentLog through the "log" connection.
create table xmlsLog(Id int identity(1,1) primary key, LogType int, Message nvarchar(max), LogTime datetime default CURRENT_TIMESTAMP)
GO
