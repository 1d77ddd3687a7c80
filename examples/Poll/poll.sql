-- The poll example's schema: votes per poll and choice, and the two procedures the Vote control calls.
drop table if exists Poll
GO
create table Poll (
  id int identity(1,1) primary key,
  PollName nvarchar(128),
  Vote nvarchar(50),
  VoteCount int default 0
)
GO
drop procedure if exists GetVoteCount
GO
create procedure GetVoteCount @PollName nvarchar(128) as
select Vote, VoteCount from Poll where PollName = @PollName
GO
drop procedure if exists IncrementPoll
GO
create procedure IncrementPoll @PollName nvarchar(128), @Vote nvarchar(50) as
if not exists(select * from Poll where PollName = @PollName and Vote = @Vote)
begin
  insert into Poll(PollName, Vote, VoteCount) values(@PollName, @Vote, 0)
end
update Poll set VoteCount = VoteCount + 1 where PollName = @PollName and Vote = @Vote
GO
