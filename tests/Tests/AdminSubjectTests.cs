/*
 * Exercises the admin screens for subjects, candidates and voter accounts. Tests seed subjects
 * whose start and end times are relative to now, then drive pages through Browser posts or, for
 * the ajax handler and file import, through raw HttpClient posts built here. Key, a six-hex suffix
 * fixed per run, keeps names unique so searches and counts only meet this run's rows. Boxes reads
 * the names of the inline entry boxes of the voter list, so add posts fill rows by position; Xlsx
 * builds a minimal workbook and Upload replays the import page's hidden fields with it.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Subjects, candidates and voters in the admin screens.</summary>
[Collection("stack")]
public class AdminSubjectTests
{
    readonly Stack stack;
    public AdminSubjectTests(Stack stack) { this.stack = stack; }
    static readonly string Key = Guid.NewGuid().ToString("N").Substring(0, 6);
    static SqlParameter P(object v) => new SqlParameter("@p", v);
    /// <summary>
    /// The subject runs from now plus startDays to seven days after that: -1 gives one already
    /// running, 1 one not yet started.
    /// </summary>
    static int Subject(string name, int startDays) => Convert.ToInt32(Stack.Sql("insert into vote_subject(votename, starttime, endtime) values(@p, @s, @e) select SCOPE_IDENTITY()",
        P(name), new SqlParameter("@s", DateTime.Now.AddDays(startDays)), new SqlParameter("@e", DateTime.Now.AddDays(startDays + 7))));
    /// <summary>
    /// Posts with a fresh HttpClient, carrying no Browser cookies or page state, and blocks on
    /// Result for the response body.
    /// </summary>
    static string Send(string url, HttpContent form) =>
        new HttpClient().PostAsync(Stack.Url + url, form).Result.Content.ReadAsStringAsync().Result;
    /// <summary>
    /// Captures the name attribute of each input whose class is "txt" plus a digit, in page order;
    /// box[0] to box[3] fill the first row's name, staff code, department and password, box[4] and
    /// box[5] the next row's name and staff code.
    /// </summary>
    static string[] Boxes(string page) => Regex.Matches(page, "name=\"(\\w+)\" class=\"txt\\d\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

    /// <summary>
    /// Sends every field the ajax handler is given, with fixed dates; counts and maxperperson
    /// default to "2" and "1" but can be passed empty. The tuples become a dictionary for
    /// FormUrlEncodedContent, so a repeated key would throw.
    /// </summary>
    static void Ajax(string t, string id, string name, string theme, string counts = "2", string maxperperson = "1") => Send("Admin/ajax/vote_new.aspx", new FormUrlEncodedContent(new[] {
        ("t", t), ("id", id), ("votename", name), ("starttime", "2024-01-01"), ("endtime", "2030-01-01"), ("voteby", "cookie"), ("counts", counts),
        ("law", "rules"), ("maxperperson", maxperperson), ("theme", theme), ("banner", ""), ("banner2", ""), ("isshowtitle", "1")
    }.ToDictionary(f => f.Item1, f => f.Item2)));

    [Fact]
    public void SubjectIsAddedAndEditedThroughAjax()
    {
        var b = new Browser();
        // Without an id the page offers save('add'); with one it offers save('update').
        Assert.Contains("save('add')", b.Get("Admin/Vote_New.aspx"));
        var name = "Subject " + Key;
        Ajax("add", "0", name, "red");
        // The name holds Key, so this finds exactly the row just added.
        var id = Stack.Sql("select id from vote_subject where votename=@p", P(name)).ToString();
        Assert.Contains("save('update')", b.Get("Admin/Vote_New.aspx?id=" + id));
        Ajax("update", id, name, "blue");
        // The get call returns the row as JSON, so the theme change is checked there rather than
        // in the form.
        Assert.Contains("\"theme\":\"blue\"", b.Get("Admin/ajax/vote_new.aspx?t=get&id=" + id));
    }

    /// <summary>
    /// Empty counts and maxperperson must be stored as 0, not refused.
    /// </summary>
    [Fact]
    public void EmptyNumbersAreAddedAsZero()
    {
        var name = "Subject empty " + Key;
        Ajax("add", "0", name, "red", "", "");
        Assert.Equal(1, Stack.Sql("select count(*) from vote_subject where counts=0 and maxperperson=0 and votename=@p", P(name)));
    }

    [Fact]
    public void SubjectsAreSearchedSetCurrentAndDeleted()
    {
        // One subject started a day ago and one starts tomorrow; both match the search, so both
        // status labels must appear.
        int running = Subject("Listed " + Key + " now", -1), later = Subject("Listed " + Key + " later", 1);
        var b = new Browser();
        var page = b.Post(b.Get("Admin/Vote_Lists.aspx"), "btn_search", ("txt_key", "Listed " + Key));
        Assert.Contains("投票进行中", page);
        Assert.Contains("投票未开始", page);
        var image = Regex.Match(page, "name=\"(gv1\\$ctl02\\$ImageButton1)\"").Groups[1].Value; // newest first: later
        // An image button posts its click point as name.x and name.y, so both are sent for the
        // page to take it as a click on that row.
        page = b.Post(page, "", (image + ".x", "1"), (image + ".y", "1"));
        // Only the row clicked, the later subject, becomes current.
        Assert.Equal(1, Stack.Sql("select iscurrent from vote_subject where id=" + later));
        Assert.Contains("images/default.png", page);
        // hf_ids carries the ids the delete link acts on, here only the running subject.
        page = b.Post(page, "$lb_delete", ("hf_ids", running.ToString()));
        Assert.Equal(0, Stack.Sql("select count(*) from vote_subject where id=" + running));
    }

    [Fact]
    public void CandidateIsAddedEditedAndDeleted()
    {
        var sid = Subject("Candidate " + Key, -1).ToString();
        var name = "Candidate " + Key;
        var b = new Browser();
        // Adding redirects to the candidate list; fm is stored as image_small, which the lookup
        // below uses to find the new row.
        b.Post(b.Get("Admin/Vote_Candidate_New.aspx"), "btn_add", ("ddl_subject", sid), ("username", name), ("dept", "IT"), ("fm", "s.png"), ("intro", "hi"));
        Assert.EndsWith("Vote_Candidate_Lists.aspx", b.Location.AbsolutePath);
        var id = Stack.Sql("select id from vote_candidate where image_small='s.png' and username=@p and sid=" + sid, P(name));
        b.Post(b.Get("Admin/Vote_Candidate_New.aspx?id=" + id), "btn_update", ("ddl_subject", sid), ("username", name + " 2"));
        Assert.Equal(name + " 2", Stack.Sql("select username from vote_candidate where id=" + id));
        b.Post(b.Get("Admin/Vote_Candidate_New.aspx?id=" + id), "deleteButton");
        // After deleteButton no row is left, which the test expects to come back as null.
        Assert.Null(Stack.Sql("select id from vote_candidate where id=" + id));
    }

    /// <summary>
    /// Ten newer subjects push the candidate's subject out of the ten newest; an update posted with
    /// no fields must still leave its sid unchanged.
    /// </summary>
    [Fact]
    public void EditKeepsASubjectOlderThanTheTenNewest()
    {
        var sid = Subject("Candidate old " + Key, -1);
        for (int i = 0; i < 10; i++) Subject("Candidate newer " + Key, -1);
        var id = Stack.Sql($"insert into vote_candidate(sid, username) values({sid}, 'Candidate old') select SCOPE_IDENTITY()");
        var b = new Browser();
        b.Post(b.Get("Admin/Vote_Candidate_New.aspx?id=" + id), "btn_update");
        Assert.Equal(sid, Stack.Sql("select sid from vote_candidate where id=" + id));
    }

    [Fact]
    public void DeletedCandidateLeavesThePollList()
    {
        var sid = Subject("Candidate cache " + Key, -1);
        var keep = Stack.Sql($"insert into vote_candidate(sid, username) values({sid}, 'Candidate keep') select SCOPE_IDENTITY()");
        var gone = Stack.Sql($"insert into vote_candidate(sid, username) values({sid}, 'Candidate gone') select SCOPE_IDENTITY()");
        var b = new Browser();
        // The first Get makes the site hold this sid's poll data, which it keeps for a minute; the
        // delete must still show on the next Get.
        Assert.Contains("Candidate gone", b.Get($"Vote/poll_red.aspx?sid={sid}&id={keep}"));
        b.Post(b.Get("Admin/Vote_Candidate_New.aspx?id=" + gone), "deleteButton");
        Assert.DoesNotContain("Candidate gone", b.Get($"Vote/poll_red.aspx?sid={sid}&id={keep}"));
    }

    [Fact]
    public void CandidatesMoveUpAndDown()
    {
        var sid = Subject("Order " + Key, -1);
        // low has orderid 1 and high 2; the list shows the higher orderid first, so the start
        // state reads "hl".
        Stack.Sql($"insert into vote_candidate(sid, username, orderid) values({sid}, 'Order low', 1); insert into vote_candidate(sid, username, orderid) values({sid}, 'Order high', 2)");
        var low = Stack.Sql("select id from vote_candidate where username='Order low' and sid=" + sid);
        var b = new Browser();
        // Reloads the list for this subject and joins the first letter of each "Order low/high" in
        // page order, so "hl" means high is above low.
        string Order() => string.Concat(Regex.Matches(b.Post(b.Get("Admin/Vote_Candidate_Lists.aspx"), "$ddl_subject", ("ddl_subject", sid.ToString())),
            "Order (low|high)").Cast<Match>().Select(m => m.Groups[1].Value[0]));
        Assert.Equal("hl", Order());
        // Moving low up swaps the pair to "lh"; moving it down again restores "hl".
        b.Get($"Admin/Vote_Candidate_Lists.aspx?t=up&sid={sid}&id={low}");
        Assert.Equal("lh", Order());
        b.Get($"Admin/Vote_Candidate_Lists.aspx?t=down&sid={sid}&id={low}");
        Assert.Equal("hl", Order());
    }

    [Fact]
    public void UsersAreAddedSearchedAndDeleted()
    {
        var b = new Browser();
        var page = b.Get("Admin/Vote_Users_Lists.aspx");
        var box = Boxes(page);
        page = b.Post(page, "btn_add", (box[0], "User " + Key), (box[1], "s5" + Key), (box[2], "dept5"), (box[3], "pw"));
        page = b.Post(page, "btn_search", ("txt_key", "s5" + Key));
        Assert.Contains("User " + Key, page);
        // The stored password must not equal the typed text.
        Assert.NotEqual("pw", Stack.Sql("select pwd from vote_users where staffcode=@p", P("s5" + Key)));
        var id = Stack.Sql("select id from vote_users where staffcode=@p", P("s5" + Key));
        // Deletes through hf_ids with the new id; the page returned must no longer list the name.
        Assert.DoesNotContain("User " + Key, b.Post(page, "$lb_delete", ("hf_ids", id.ToString())));
    }

    [Fact]
    public void RowWithoutNameIsNotAdded()
    {
        var b = new Browser();
        var page = b.Get("Admin/Vote_Users_Lists.aspx");
        var box = Boxes(page);
        // The first row has only a staff code and must be skipped; the second row has a name and
        // staff code and must be added.
        b.Post(page, "btn_add", (box[1], "noname" + Key), (box[4], "A5b " + Key), (box[5], "named" + Key));
        Assert.Equal(0, Stack.Sql("select count(*) from vote_users where staffcode=@p", P("noname" + Key)));
        Assert.Equal(1, Stack.Sql("select count(*) from vote_users where staffcode=@p", P("named" + Key)));
    }

    /// <summary>
    /// Copies every hidden field of a fresh import page, HTML-decoded because the markup encodes
    /// their values, into a multipart form, presses Button1 and attaches the bytes as fudExcel
    /// under the given name; empty also ticks cb_del.
    /// </summary>
    static string Upload(string file, byte[] bytes, bool empty = false)
    {
        var form = new MultipartFormDataContent();
        foreach (Match m in Regex.Matches(new Browser().Get("Admin/Vote_Users_Imports.aspx"), "type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            form.Add(new StringContent(WebUtility.HtmlDecode(m.Groups[2].Value)), m.Groups[1].Value);
        form.Add(new StringContent("x"), "Button1");
        if (empty) form.Add(new StringContent("on"), "cb_del");
        form.Add(new ByteArrayContent(bytes), "fudExcel", file);
        return Send("Admin/Vote_Users_Imports.aspx", form);
    }

    [Fact]
    public void ExcelUploadAddsUsers()
    {
        // The first row holds the column titles, the second one voter; the stored password must
        // again differ from the typed one.
        Assert.Contains("alert(", Upload("users.xlsx", Xlsx(new[] { "姓名", "员工号", "部门", "密码" }, new[] { "Imported " + Key, "s6" + Key, "dept6", "pw" })));
        Assert.Equal("Imported " + Key, Stack.Sql("select username from vote_users where staffcode=@p", P("s6" + Key)));
        Assert.NotEqual("pw", Stack.Sql("select pwd from vote_users where staffcode=@p", P("s6" + Key)));
    }

    [Fact]
    public void OnlySpreadsheetsAreSaved()
    {
        // A .csv upload is refused with an alert and leaves no .csv file in temp.
        Assert.Contains("alert(", Upload("users.csv", new byte[] { 65, 10 }));
        Assert.Empty(Directory.GetFiles(Path.Combine(stack.Site, "temp"), "*.csv"));
    }

    [Fact]
    public void FailedImportKeepsTheVoters()
    {
        Stack.Sql("insert into vote_users(username, staffcode) values('Imported kept', @p)", P("k6" + Key));
        // The sheet lacks the department column and asks to empty the voters first (cb_del); the
        // voter added beforehand must survive.
        Upload("nodept.xlsx", Xlsx(new[] { "姓名", "员工号", "密码" }, new[] { "Imported bad", "b6" + Key, "pw" }), true);
        Assert.Equal(1, Stack.Sql("select count(*) from vote_users where staffcode=@p", P("k6" + Key)));
    }

    /// <summary>The smallest .xlsx that ExcelDataReader reads: workbook, its relations, one sheet of inline strings.</summary>
    static byte[] Xlsx(params string[][] rows)
    {
        const string ns = "http://schemas.openxmlformats.org/";
        var parts = new[] {
            ("xl/workbook.xml", $"<workbook xmlns=\"{ns}spreadsheetml/2006/main\" xmlns:r=\"{ns}officeDocument/2006/relationships\"><sheets><sheet name=\"s\" sheetId=\"1\" r:id=\"r1\"/></sheets></workbook>"),
            ("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{ns}package/2006/relationships\"><Relationship Id=\"r1\" Type=\"{ns}officeDocument/2006/relationships/worksheet\" Target=\"s.xml\"/></Relationships>"),
            ("xl/s.xml", $"<worksheet xmlns=\"{ns}spreadsheetml/2006/main\"><sheetData>" + string.Concat(rows.Select(r =>
                "<row>" + string.Concat(r.Select(v => $"<c t=\"inlineStr\"><is><t>{v}</t></is></c>")) + "</row>")) + "</sheetData></worksheet>")
        };
        // The folder name uses Key, so it is the same for every call in a run; folder and zip are
        // deleted before returning, since CreateFromDirectory throws if the zip already exists.
        var dir = Path.Combine(Path.GetTempPath(), "xlsx" + Key);
        foreach (var (path, xml) in parts)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, path)));
            File.WriteAllText(Path.Combine(dir, path), xml);
        }
        // Entries are stored relative to dir, so the parts sit at xl/... inside the archive.
        ZipFile.CreateFromDirectory(dir, dir + ".xlsx");
        var bytes = File.ReadAllBytes(dir + ".xlsx");
        Directory.Delete(dir, true);
        File.Delete(dir + ".xlsx");
        return bytes;
    }
}
