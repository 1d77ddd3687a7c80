/*
 * Drives the admin data screens against the shared running stack: each test seeds rows straight
 * into the database with the static helpers, opens an admin page, posts its form and checks the
 * HTML or the tables. Id runs every insert and returns the new row's identity, so Subject, User
 * and Vote can be chained to build a subject with its voters and records. Names and IPs carry the
 * per-run suffix U, so searches and counts only meet rows made by this run. Pick adds the subject
 * choice to a post, so the screens that filter by subject show only this test's data.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

/// <summary>Voters of a subject, statistics, voting records, IP block list, IP places, mail settings.</summary>
[Collection("stack")]
public class AdminDataTests
{
    /// <summary>
    /// Fixture that xUnit injects for the "stack" collection; classes in one collection run one
    /// after another, so their database writes do not interleave.
    /// </summary>
    readonly Stack stack;
    public AdminDataTests(Stack stack) { this.stack = stack; }
    /// <summary>
    /// Six hex characters from a fresh GUID, fixed once per run because the field is static;
    /// appended to names so Contains and DoesNotContain only see rows this run made.
    /// </summary>
    static readonly string U = Guid.NewGuid().ToString("N").Substring(0, 6);

    static int Id(string sql, params object[] v)
    {
        var ps = new SqlParameter[v.Length];
        for (int i = 0; i < v.Length; i++) ps[i] = new SqlParameter("@p" + i, v[i]);
        // The batch ends with select SCOPE_IDENTITY(), so the scalar is the identity of the insert
        // just made; link-row inserts also go through here and simply ignore the result.
        return Convert.ToInt32(Stack.Sql(sql + "; select SCOPE_IDENTITY()", ps));
    }
    /// <summary>
    /// New subjects are never current (iscurrent 0) and default to cookie voting; every subject of
    /// a run gets the same name "s" plus U, so tests tell them apart by id only.
    /// </summary>
    static int Subject(string voteby = "cookie") => Id("insert into vote_subject(votename,voteby,iscurrent) values(@p0,@p1,0)", "s" + U, voteby);
    static int User(int sid, string name, string dept)
    {
        // Staffcode is set equal to username and the password to a fixed '1'; only the rows matter
        // to these tests.
        int uid = Id("insert into vote_users(username,staffcode,dept,pwd) values(@p0,@p0,@p1,'1')", name, dept);
        // sid 0 makes a user linked to no subject, used as the negative case of the department
        // search.
        if (sid > 0) Id("insert into vote_subjects_users(sid,uid) values(@p0,@p1)", sid, uid);
        return uid;
    }
    static void Vote(int sid, string key, string ip) =>
        Id("insert into vote_votingdetail(sid,candidatename,votekey,voteip,votedate) values(@p0,@p1,@p1,@p2,@p3)", sid, key, ip, DateTime.Now);
    /// <summary>Opens page, picks subject sid in its list and posts button.</summary>
    static Browser Pick(string page, int sid, string button, params (string, string)[] fields)
    {
        var b = new Browser();
        // The subject id is appended after the caller's fields, and the form posted is the one
        // just fetched by Get.
        b.Post(b.Get(page), button, fields.Append(("ddl_votesubject", sid.ToString())).ToArray());
        return b;
    }

    /// <summary>
    /// Of three users only a7x is both linked to sid and in d7x: a7y is linked but in d7y, and a7z
    /// is in d7x but linked to nothing, so the search must filter on link and department together.
    /// </summary>
    [Fact]
    public void SubjectVotersSearchByDept()
    {
        int sid = Subject();
        User(sid, "a7x" + U, "d7x"); User(sid, "a7y" + U, "d7y"); User(0, "a7z" + U, "d7x");
        var b = new Browser();
        b.Post(b.Get("Admin/vote_subject_users.aspx?sid=" + sid), "btn_search", ("txt_dept", "d7x"));
        Assert.Contains("a7x" + U, b.Html);
        Assert.DoesNotContain("a7y" + U, b.Html);
        Assert.DoesNotContain("a7z" + U, b.Html);
    }

    [Fact]
    public void AddLinkPutsUserOnSubject()
    {
        // The user starts unlinked (sid 0), so it can reach the subject's voter list only through
        // the add link.
        int sid = Subject(), uid = User(0, "a8" + U, "d8");
        var b = new Browser();
        b.Post(b.Get("Admin/Vote_addvoteuser.aspx?sid=" + sid), "btn_search", ("txt_username", "a8" + U));
        // Matched as it appears in the HTML, with & written as &amp;; HtmlDecode turns it back
        // into a usable query string before it is followed.
        var link = $"Vote_addvoteuser.aspx?t=add&amp;sid={sid}&amp;uid={uid}";
        Assert.Contains(link, b.Html);
        b.Get("Admin/" + WebUtility.HtmlDecode(link));
        Assert.Contains("a8" + U, b.Get("Admin/vote_subject_users.aspx?sid=" + sid));
    }

    [Fact]
    public void DataTotalsVotersAndTopIps()
    {
        int sid = Subject();
        Vote(sid, "k1", "10.9.0.1"); Vote(sid, "k1", "10.9.0.1"); Vote(sid, "k2", "10.9.0.2");
        var b = Pick("Admin/Vote_Data.aspx", sid, "Button1");
        Assert.Contains("id=\"lbl_total\">3<", b.Html);
        Assert.Contains("id=\"lbl_people\">2<", b.Html);
        Assert.Contains("10.9.0.2", b.Html);
    }

    [Fact]
    public void ReportingListsWhoHasNotVoted()
    {
        // Keys are staff codes here: two linked users, only a10x voted, so totals are 2 people and
        // 1 not voted, and only a10y is listed.
        int sid = Subject("votebyusername");
        User(sid, "a10x" + U, "d"); User(sid, "a10y" + U, "d");
        Vote(sid, "a10x" + U, "10.10.0.1");
        var b = Pick("Admin/Vote_Reporting.aspx", sid, "$ddl_votesubject");
        Assert.Contains("id=\"lbl_totalpeople\">2<", b.Html);
        Assert.Contains("id=\"lbl_unvotepeople\">1<", b.Html);
        Assert.Contains("a10y" + U, b.Html);
        Assert.DoesNotContain("a10x" + U, b.Html);
    }

    [Fact]
    public void ViewDetailShowsTheRecords()
    {
        int sid = Subject();
        Vote(sid, "a11" + U, "10.11.0.1");
        Assert.Contains("a11" + U, new Browser().Get("Admin/Vote_ViewDetail.aspx?sid=" + sid));
    }

    [Fact]
    public void BlockAnIp()
    {
        var b = new Browser();
        // The text is "10.12." plus six hex characters, not a dotted address; the page must still
        // store it as typed, in exactly one row.
        b.Post(b.Get("Admin/IP_Block.aspx"), "Button1", ("txt_ip", "10.12." + U));
        Assert.Contains("10.12." + U, b.Html);
        Assert.Equal(1, Stack.Sql("select count(*) from vote_ip_block where ip=@p", new SqlParameter("@p", "10.12." + U)));
    }

    [Fact]
    public void IpFxFiltersOnIpAndFillsProvince()
    {
        int sid = Subject();
        // Only the first record matches the "10.13." filter; the second proves the filter excludes
        // others.
        Vote(sid, "a13", "10.13.0.1"); Vote(sid, "a13", "10.99.0.1");
        var b = Pick("Admin/ip_fx.aspx", sid, "Button1", ("txt_ip", "10.13."));
        Assert.Contains("10.13.0.1", b.Html);
        Assert.DoesNotContain("10.99.0.1", b.Html);
        b.Post(b.Html, "btn_gen_pro");
        Assert.Contains("qqwry.dat", b.Html); // no IP data file yet: the page says so
        // a one-record qqwry.dat: header (first and last index at 26), record (end IP, country, area), index (start IP 0, record 8)
        File.WriteAllBytes(Path.Combine(stack.Site, "App_Data", "qqwry.dat"), Encoding.GetEncoding(28591).GetBytes(
            "\x1a\0\0\0\x1a\0\0\0\xff\xff\xff\xffTestland\0Town\0\0\0\0\0\x08\0\0"));
        // With the file in place the same button fills the province column; the expected value is
        // the record's two text fields joined by a space.
        b.Post(b.Html, "btn_gen_pro");
        Assert.Equal("Testland Town", Stack.Sql("select province from vote_votingdetail where sid=@p and voteip='10.13.0.1'", new SqlParameter("@p", sid)));
    }

    [Fact]
    public void ConfigEmailSavesSendsAndSwitches()
    {
        // Port 0 lets the system pick a free loopback port; it is read from LocalEndpoint after
        // Start and typed into the settings so the site's test mail reaches this listener.
        var smtp = new TcpListener(IPAddress.Loopback, 0);
        smtp.Start();
        // The fake server waits on a pool thread in AcceptTcpClient; it must be listening before
        // the test button is posted.
        var mail = Task.Run(() => Smtp(smtp));
        var port = ((IPEndPoint)smtp.LocalEndpoint).Port.ToString();
        var b = new Browser();
        b.Post(b.Get("Admin/Config_Email.aspx"), "save", ("cb_issendmail", "on"), ("txt_smtp", "127.0.0.1"), ("txt_port", port), ("txt_mail", "from@test.local"));
        // An alert( in the reply is taken as the save confirmation.
        Assert.Contains("alert(", b.Html);
        b.Post(b.Get("Admin/Config_Email.aspx"), "test", ("txt_testemail", "to@test.local"));
        // Waits up to 20 seconds for the one SMTP conversation; the RCPT line proves the test
        // address was used as recipient.
        Assert.True(mail.Wait(20000));
        Assert.Contains("RCPT TO:<to@test.local>", mail.Result);
        smtp.Stop();
        // The reloaded page must show the saved port and a ticked checkbox.
        Assert.Contains("value=\"" + port + "\"", b.Get("Admin/Config_Email.aspx"));
        // The two alternatives accept the checked attribute either before or after the box's name
        // inside the tag.
        Assert.Matches("checked=\"checked\"[^>]*cb_issendmail|cb_issendmail[^>]*checked", b.Html);
        // The switch sends the browser to the EWS page; while that mode is on, opening the SMTP
        // page also ends there, and switching again returns to Config_Email.aspx.
        b.Post(b.Html, "$lb_switch");
        Assert.EndsWith("Config_Email_EWS.aspx", b.Location.AbsolutePath);
        b.Get("Admin/Config_Email.aspx"); // switched: the SMTP page sends you on
        Assert.EndsWith("Config_Email_EWS.aspx", b.Location.AbsolutePath);
        b.Post(b.Html, "$lb_switch");
        Assert.EndsWith("Config_Email.aspx", b.Location.AbsolutePath);
    }

    /// <summary>A tiny SMTP server for one mail: answers 220/250/354/221, returns what the client said.</summary>
    static string Smtp(TcpListener listener)
    {
        // Serves exactly one client and returns when it sends QUIT or closes the stream.
        using (var c = listener.AcceptTcpClient())
        {
            var r = new StreamReader(c.GetStream());
            // AutoFlush sends each reply at once, and the CRLF line end is what SMTP expects.
            var w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            var log = new StringBuilder();
            w.WriteLine("220 test");
            // Every command line is logged, message body lines are not. After DATA it answers 354,
            // skips lines up to a lone ".", then falls through to 250 to accept the message; any
            // other command gets 250 as well.
            for (string line; (line = r.ReadLine()) != null;)
            {
                log.AppendLine(line);
                if (line.StartsWith("QUIT")) { w.WriteLine("221 bye"); break; }
                if (line.StartsWith("DATA")) { w.WriteLine("354 go"); while (r.ReadLine() != ".") { } }
                w.WriteLine("250 ok");
            }
            return log.ToString();
        }
    }
}
