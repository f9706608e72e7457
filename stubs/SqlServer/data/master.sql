-- master database of the SQL Server stand-in: its SQL logins (sysdatabases is added at start).
create table syslogins (name nvarchar(128), password nvarchar(128));
insert into syslogins values ('sa', 'Serwer2026');
