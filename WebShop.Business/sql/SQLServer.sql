-- WebShopBusiness 的数据表 (SQL Server)
create table TSysUser (
	id int identity(1,1) primary key,
	userid varchar(20) not null,
	username varchar(50),
	password varchar(50),
	Enterdate datetime,
	HasOff char(1),
	sex varchar(10),
	birthday datetime,
	address varchar(200),
	phone varchar(30),
	mobil varchar(30),
	email varchar(100),
	remark varchar(200)
);
create table TSysRole (
	roleid varchar(20) not null primary key,
	rolename varchar(50)
);
create table TSysRoleUser (
	userid varchar(20) not null,
	roleid varchar(20) not null
);
create table TSysRolePers (
	Pageid varchar(20) not null,
	roleid varchar(20) not null,
	canvisit char(1),
	canedit char(1),
	cancheck char(1)
);
create table TSysEvent (
	FlowNo int identity(1,1) primary key,
	PageID varchar(20),
	PageName varchar(50),
	Userid varchar(20),
	Timein datetime,
	Timeout datetime,
	ClientName varchar(50)
);
create table TSysParm (
	ParmID int identity(1,1) primary key,
	ParmName varchar(50) not null,
	ParmValue varchar(200),
	ValueType varchar(20),
	ParmType varchar(20),
	IsSystem char(1),
	ParmDescribe varchar(200),
	ValueList varchar(200)
);
create table TSysresource (
	Pageid varchar(20) not null primary key,
	Pagename varchar(50),
	bslink varchar(200),
	Parent char(20),
	Remark varchar(200)
);
