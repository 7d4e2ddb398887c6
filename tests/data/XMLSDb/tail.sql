-- the table the last batch fills
create table tail(n int)
go 
insert into tail values(1)
