-- A database of the SQL Server stand-in that is no company.
create table sysproperties (name nvarchar(128), value nvarchar(128));
insert into sysproperties values ('inspdm', 'false');
insert into sysproperties values ('nazwa', 'Archiwum');
