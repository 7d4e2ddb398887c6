create table people(id int identity(1,1) primary key, name nvarchar(50), score float, note nvarchar(max))
GO
insert into people(name,score,note) values(N'王小明',2.5,'first')
GO
insert into people(name,score,note) values('Bob',1.5,null)
GO
insert into people(name,score,note) values('Carol',0.5,'third')
GO
insert into people(name,score,note) values('Dan',3,'fourth')
GO
insert into people(name,score,note) values('Eve',4,'fifth')
GO
