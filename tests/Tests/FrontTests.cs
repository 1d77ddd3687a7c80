/*
 * Checks the public voting pages and login end to end. Each test makes its own subject through
 * Subject, whose voteby, theme, counts and maxperperson choose the behaviour under test, adds
 * candidates, votes through Browser and counts vote_votingdetail rows. Poll opens a candidate's
 * poll page and posts pollBtn with that candidate in staffs plus any login fields. MultiVote reads
 * the picture code from the session through a helper page it writes into the site. N gives fresh
 * eight-hex names, so pages the site holds for other subjects never interfere.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using Xunit;

/// <summary>The front pages (Vote/) and login: each test votes on a subject of its own (pages cache subjects a minute).</summary>
[Collection("stack")]
public class FrontTests
{
    readonly Stack stack;
    public FrontTests(Stack stack) { this.stack = stack; }

    static string N() => Guid.NewGuid().ToString("N").Substring(0, 8);
    static SqlParameter P(string name, object value) => new SqlParameter(name, value);
    static int Int(string sql, int sid) => Convert.ToInt32(Stack.Sql(sql, P("@sid", sid)));
    static int Votes(int sid) => Int("select count(*) from vote_votingdetail where sid=@sid", sid);

    /// <summary>
    /// start and end are day offsets from now; the defaults -1 and 1 make a running subject, and
    /// counts and max default to 0.
    /// </summary>
    static int Subject(string voteby, string theme = "red", int counts = 0, int max = 0, int start = -1, int end = 1) =>
        Convert.ToInt32(Stack.Sql("insert into vote_subject(votename,starttime,endtime,voteby,counts,maxperperson,theme,law) " +
            "values(@n,@s,@e,@v,@c,@m,@t,'rules here'); select SCOPE_IDENTITY()", P("@n", "subject " + N()),
            P("@s", DateTime.Now.AddDays(start)), P("@e", DateTime.Now.AddDays(end)), P("@v", voteby), P("@c", counts), P("@m", max), P("@t", theme)));

    static int Candidate(int sid, string name, int polling = 0) =>
        Convert.ToInt32(Stack.Sql("insert into vote_candidate(sid,username,intro,polling) values(@sid,@n,@i,@p); select SCOPE_IDENTITY()",
            P("@sid", sid), P("@n", name), P("@i", "intro of " + name), P("@p", polling)));

    static string User(string pwd)
    {
        var code = "s" + N();
        // The password is stored as Common.UserHelper.HashPwd of staff code and password, so a
        // login with pwd matches the row; the staff code is returned.
        Stack.Sql("insert into vote_users(username,staffcode,pwd) values(@n,@c,@p)", P("@n", "name " + code), P("@c", code), P("@p", Common.UserHelper.HashPwd(code, pwd)));
        return code;
    }

    static string Login(Browser b, string code, string pwd) =>
        b.Post(b.Get("login.aspx"), "btn_login", ("txt_staffcode", code), ("txt_pwd", pwd));

    static string Poll(Browser b, int sid, int id, params (string, string)[] fields)
    {
        var page = b.Get($"Vote/poll_red.aspx?sid={sid}&id={id}");
        // Always adds staffs set to the candidate id after the caller's fields.
        return b.Post(page, "$pollBtn", new List<(string, string)>(fields) { ("staffs", id.ToString()) }.ToArray());
    }

    /// <summary>
    /// votebyip with the blue theme lands on votes_multi_blue; votebyusername with the default red
    /// theme on votes_red.
    /// </summary>
    [Fact]
    public void DefaultGoesToThePageOfThemeAndVoteby()
    {
        var b = new Browser();
        b.Get($"Vote/Default.aspx?sid={Subject("votebyip", "blue")}");
        Assert.Equal("/Vote/votes_multi_blue.aspx", b.Location.AbsolutePath);
        b.Get($"Vote/Default.aspx?sid={Subject("votebyusername")}");
        Assert.Equal("/Vote/votes_red.aspx", b.Location.AbsolutePath);
    }

    [Fact]
    public void VotesPageListsCandidatesWithIntroAndPollLinks()
    {
        var sid = Subject("votebyloginname", "blue");
        var id = Candidate(sid, "cand " + N());
        var html = new Browser().Get($"Vote/votes_blue.aspx?sid={sid}");
        Assert.Contains($"intro_red.aspx?sid={sid}&id={id}", html);
        Assert.Contains($"poll_red.aspx?sid={sid}&id={id}", html);
        Assert.Contains("rules here", html);
        Assert.Contains("../login.aspx", html);
    }

    [Fact]
    public void MultiPageTicksCandidatesUntilTheVoteCookie()
    {
        var sid = Subject("cookie", counts: 2);
        var id = Candidate(sid, "cand " + N());
        var b = new Browser();
        // The candidate's id is pre-filled in hf_ids and the page links to Poll_M; once a
        // hasvote_{sid} cookie is set by hand, the page shows its notice and drops the vote()
        // script.
        Assert.Contains($"name=\"hf_ids\" value='{id}'", b.Get($"Vote/votes_multi_red.aspx?sid={sid}"));
        Assert.Contains($"Poll_M.aspx?sid={sid}&ids=", b.Html);
        b.Cookies.Add(new Uri(Stack.Url), new Cookie("hasvote_" + sid, "x"));
        Assert.Contains("您已经投过票了", b.Get($"Vote/votes_multi_red.aspx?sid={sid}"));
        Assert.DoesNotContain("return vote()", b.Html);
    }

    /// <summary>
    /// counts 2, max 1: the first vote for a succeeds, a second for a breaks max, c succeeds and
    /// reaches 2, so d breaks counts; two rows remain and a's polling is 1.
    /// </summary>
    [Fact]
    public void CookieVoteKeepsCountsAndPerCandidateLimits()
    {
        var sid = Subject("cookie", counts: 2, max: 1);
        int a = Candidate(sid, "a" + N()), c = Candidate(sid, "c" + N()), d = Candidate(sid, "d" + N());
        var b = new Browser();
        Assert.Contains("投票成功", Poll(b, sid, a));
        Assert.Contains("最多只能够投1票", Poll(b, sid, a));
        Assert.Contains("投票成功", Poll(b, sid, c));
        Assert.Contains("已经达到投票的限制", Poll(b, sid, d));
        Assert.Equal(2, Votes(sid));
        Assert.Equal(1, Int("select polling from vote_candidate where sid=@sid and id=" + a, sid));
    }

    /// <summary>
    /// Both posts replay the same page fetched once; with counts 1 the second is refused and only
    /// one row is stored.
    /// </summary>
    [Fact]
    public void CookieVoteCountsTheVotesOfAPageLeftOpen()
    {
        var sid = Subject("cookie", counts: 1);
        var a = Candidate(sid, "a" + N());
        var b = new Browser();
        var page = b.Get($"Vote/poll_red.aspx?sid={sid}&id={a}");
        Assert.Contains("投票成功", b.Post(page, "$pollBtn"));
        Assert.Contains("已经达到投票的限制", b.Post(page, "$pollBtn"));
        Assert.Equal(1, Votes(sid));
    }

    [Fact]
    public void IpVoteKeepsThePerCandidateLimit()
    {
        // max 1 by IP: the second vote for a from the same address is refused.
        var sid = Subject("votebyip", max: 1);
        var a = Candidate(sid, "a" + N());
        var b = new Browser();
        Assert.Contains("投票成功", Poll(b, sid, a));
        Assert.Contains("最多只能够投1票", Poll(b, sid, a));
        Assert.Equal(1, Votes(sid));
    }

    [Fact]
    public void StaffCodeVoteNeedsPasswordAndARightOnTheSubject()
    {
        var sid = Subject("votebyusername");
        var a = Candidate(sid, "a" + N());
        var code = User("pw");
        var b = new Browser();
        // The first try fails because the user has no link to the subject; after the link a wrong
        // password still fails; the right one succeeds and stores the staff code as key.
        Assert.Contains("密码错误或者无投票权", Poll(b, sid, a, ("txt_label1value", code), ("txt_label2value", "pw")));
        Stack.Sql("insert into vote_subjects_users(sid,uid) select @sid, id from vote_users where staffcode=@c", P("@sid", sid), P("@c", code));
        Assert.Contains("密码错误或者无投票权", Poll(b, sid, a, ("txt_label1value", code), ("txt_label2value", "bad")));
        Assert.Contains("投票成功", Poll(b, sid, a, ("txt_label1value", code), ("txt_label2value", "pw")));
        Assert.Equal(code, Stack.Sql("select votekey from vote_votingdetail where sid=@sid", P("@sid", sid)));
    }

    [Fact]
    public void LoginNameVoteAsksToSignInFirst()
    {
        var sid = Subject("votebyloginname");
        var a = Candidate(sid, "a" + N());
        var code = User("pw");
        var b = new Browser();
        // Before login the page shows a sign-in prompt and no pollBtn; after Login the vote stores
        // the login's staff code.
        Assert.Contains("请先单击底部的登录按钮", b.Get($"Vote/poll_red.aspx?sid={sid}&id={a}"));
        Assert.DoesNotContain("pollBtn", b.Html);
        Login(b, code, "pw");
        Assert.Contains("投票成功", Poll(b, sid, a));
        Assert.Equal(code, Stack.Sql("select votekey from vote_votingdetail where sid=@sid", P("@sid", sid)));
    }

    [Fact]
    public void PollOutsideTheDatesIsClosed()
    {
        // Days 2 to 3 is not yet open; days -5 to -2 has ended and offers no pollBtn.
        var sid = Subject("cookie", start: 2, end: 3);
        Assert.Contains("投票还未开始", new Browser().Get($"Vote/poll_red.aspx?sid={sid}&id={Candidate(sid, "a" + N())}"));
        sid = Subject("cookie", start: -5, end: -2);
        var html = new Browser().Get($"Vote/poll_red.aspx?sid={sid}&id={Candidate(sid, "a" + N())}");
        Assert.Contains("投票已经结束", html);
        Assert.DoesNotContain("pollBtn", html);
    }

    [Fact]
    public void MultiVoteChecksThePictureCodeAndTheIpBlockList()
    {
        // A tiny page that prints Session["GetCode"], so the test can read the picture code that
        // GetCode.aspx put in the same session.
        File.WriteAllText(Path.Combine(stack.Site, "Vote", "code_for_test.aspx"), "<%@ Page Language=\"C#\" %><%= Session[\"GetCode\"] %>");
        var sid = Subject("cookie", max: 24);
        int a = Candidate(sid, "a" + N()), c = Candidate(sid, "c" + N());
        var b = new Browser();
        var page = b.Get($"Vote/Poll_M.aspx?sid={sid}&ids={a};{c};");
        // GetCode is fetched after Poll_M and before reading the code, so the session holds the
        // code the form will check.
        Assert.Contains("PNG", b.Get("Vote/GetCode.aspx"));
        var code = b.Get("Vote/code_for_test.aspx").Trim();
        Assert.Contains("验证码错误", b.Post(page, "$pollBtn", ("VerifyCode", "x" + code)));
        // The local address is blocked for this one post only; finally removes it so later tests
        // can vote.
        Stack.Sql("insert into vote_ip_block(ip) values('127.0.0.1')");
        try { Assert.Contains("黑名单", b.Post(page, "$pollBtn", ("VerifyCode", code))); }
        finally { Stack.Sql("delete from vote_ip_block where ip='127.0.0.1'"); }
        // Neither refused post stored a vote.
        Assert.Equal(0, Votes(sid));
        Assert.Contains("投票成功", b.Post(page, "$pollBtn", ("VerifyCode", code)));
        // Two ids were posted, so two rows.
        Assert.Equal(2, Votes(sid));
        Assert.NotNull(b.Cookies.GetCookies(new Uri(Stack.Url))["hasvote_" + sid]);
        var sameSession = new Browser();
        // A second Browser sharing only the session cookie posts the code already spent; it is
        // refused and the count stays 2.
        sameSession.Cookies.Add(b.Cookies.GetCookies(new Uri(Stack.Url))["ASP.NET_SessionId"]);
        Assert.Contains("验证码过期", sameSession.Post(sameSession.Get($"Vote/Poll_M.aspx?sid={sid}&ids={a};{c};"), "$pollBtn", ("VerifyCode", code)));
        Assert.Equal(2, Votes(sid));
    }

    /// <summary>Opens Poll_M for ids and posts it with the picture code that it asked for.</summary>
    string MultiVote(int sid, string ids, Action beforePost = null)
    {
        File.WriteAllText(Path.Combine(stack.Site, "Vote", "code_for_test.aspx"), "<%@ Page Language=\"C#\" %><%= Session[\"GetCode\"] %>");
        var b = new Browser();
        var page = b.Get($"Vote/Poll_M.aspx?sid={sid}&ids={ids}");
        b.Get("Vote/GetCode.aspx");
        var code = b.Get("Vote/code_for_test.aspx").Trim();
        // beforePost runs after the code is read and before the post, letting a test wait out a
        // deadline.
        beforePost?.Invoke();
        return b.Post(page, "$pollBtn", ("VerifyCode", code));
    }

    [Fact]
    public void MultiVoteTakesEachCandidateOnceUpToTheSubjectsCount()
    {
        // counts 2: three distinct ids are refused; a;a;a; is accepted but stores a single vote.
        var sid = Subject("cookie", counts: 2, max: 24);
        int a = Candidate(sid, "a" + N()), c = Candidate(sid, "c" + N()), d = Candidate(sid, "d" + N());
        Assert.Contains("最多只能选择2个候选人", MultiVote(sid, $"{a};{c};{d};"));
        Assert.Contains("投票成功", MultiVote(sid, $"{a};{a};{a};"));
        Assert.Equal(1, Votes(sid));
    }

    [Fact]
    public void MultiVoteAfterTheEndIsRefused()
    {
        // counts 0 and max 24 leave only the dates able to refuse this vote.
        var sid = Convert.ToInt32(Stack.Sql("insert into vote_subject(votename,starttime,endtime,voteby,counts,maxperperson) values('ending',@s,@e,'cookie',0,24); select SCOPE_IDENTITY()",
            P("@s", DateTime.Now.AddDays(-2)), P("@e", DateTime.Now.AddDays(-1).AddSeconds(2))));
        Assert.Contains("不在投票时间内", MultiVote(sid, Candidate(sid, "a" + N()) + ";", () => System.Threading.Thread.Sleep(3000)));
        Assert.Equal(0, Votes(sid));
    }

    /// <summary>
    /// low has polling 5 and high 9; InRange asserts high appears, at index 0 or later, no later
    /// than low on the result page.
    /// </summary>
    [Fact]
    public void IntroAndResultShowCandidatesHighestFirst()
    {
        var sid = Subject("cookie");
        string low = "low" + N(), high = "high" + N();
        var id = Candidate(sid, low, 5);
        Candidate(sid, high, 9);
        Assert.Contains("intro of " + low, new Browser().Get($"Vote/intro_red.aspx?sid={sid}&id={id}"));
        var html = new Browser().Get($"Vote/result_blue.aspx?sid={sid}");
        Assert.InRange(html.IndexOf(high), 0, html.IndexOf(low));
    }

    [Fact]
    public void LoginRefusesAWrongPairAndShowsTheNameUntilLogout()
    {
        var sid = Subject("votebyusername");
        var code = User("pw");
        var b = new Browser();
        Assert.Contains("员工号或密码错误", Login(b, code, "bad"));
        Login(b, code, "pw");
        Assert.Contains("name " + code, b.Get($"Vote/votes_red.aspx?sid={sid}"));
        // The new name contains < and >; both list pages must show them HTML-encoded.
        Stack.Sql("update vote_users set username=@n where staffcode=@c", P("@n", "Lee <IT> " + code), P("@c", code));
        Assert.Contains("Lee &lt;IT&gt; " + code, b.Get($"Vote/votes_red.aspx?sid={sid}"));
        Assert.Contains("Lee &lt;IT&gt; " + code, b.Get($"Vote/votes_multi_red.aspx?sid={sid}"));
        // After Logout the page shows the login prompt again instead of the name.
        b.Get("Logout.aspx");
        Assert.Contains("请登录", b.Get($"Vote/votes_red.aspx?sid={sid}"));
    }
}
