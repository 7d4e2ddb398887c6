insert into people(name,score) values('Zed',9)
GO
insert into nothere values(1)
GO
