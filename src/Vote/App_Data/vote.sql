drop table if exists vote_subject
drop table if exists vote_candidate
drop table if exists vote_votingdetail
drop table if exists vote_users
drop table if exists vote_subjects_users
drop table if exists vote_ip_block
drop table if exists votetitle
drop table if exists voteitem
drop table if exists voteDetails
GO
create table vote_subject (
  id int identity(1,1) primary key,
  votename nvarchar(200),
  starttime datetime,
  endtime datetime,
  voteby nvarchar(50),
  counts int default 0,
  law nvarchar(max),
  maxperperson int default 0,
  theme nvarchar(50),
  banner nvarchar(500),
  banner2 nvarchar(500),
  isshowtitle int default 1,
  iscurrent int default 0
)
GO
create table vote_candidate (
  id int identity(1,1) primary key,
  sid int,
  username nvarchar(100),
  staffcode nvarchar(50),
  dept nvarchar(100),
  intro nvarchar(max),
  image_small nvarchar(500),
  image_big nvarchar(500),
  orderid int default 0,
  polling int default 0
)
GO
create table vote_votingdetail (
  id int identity(1,1) primary key,
  sid int,
  candidateid int,
  candidatename nvarchar(100),
  votekey nvarchar(200),
  voteip nvarchar(50),
  votedate datetime,
  username nvarchar(100),
  staffcode nvarchar(50),
  dept nvarchar(100),
  province nvarchar(200)
)
GO
create table vote_users (
  id int identity(1,1) primary key,
  username nvarchar(100),
  staffcode nvarchar(50),
  dept nvarchar(100),
  pwd nvarchar(100)
)
GO
create table vote_subjects_users (
  id int identity(1,1) primary key,
  sid int,
  uid int
)
GO
create table vote_ip_block (
  id int identity(1,1) primary key,
  ip nvarchar(50)
)
GO
create table votetitle (
  id int identity(1,1) primary key,
  title nvarchar(200),
  voteitems int default 0,
  answer nvarchar(100)
)
GO
create table voteitem (
  id int identity(1,1) primary key,
  titleid int,
  seq int,
  content nvarchar(500),
  link nvarchar(500),
  isrightanswer int default 0
)
GO
create table voteDetails (
  id int identity(1,1) primary key,
  voteID int,
  content nvarchar(500),
  counts int default 0
)
GO
