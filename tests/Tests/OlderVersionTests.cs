/*
 * Drives the older admin and result pages through a real browser session and checks the database
 * directly afterwards. Title seeds a votetitle row and its voteitem rows, because the pages only
 * edit rows that already exist. Item and Names read back what a page stored or rendered. The
 * shared Stack fixture keeps the site and database running across tests, so each test seeds its
 * own title and only reads rows for that id.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>AdmEditItems.aspx (with VoteInput.ascx, AdmList.aspx) and showResult.aspx, older-version screens.</summary>
[Collection("stack")]
public class OlderVersionTests
{
    /// <summary>
    /// Taking Stack makes xUnit create the shared fixture, and so start the site, before any test
    /// here runs.
    /// </summary>
    public OlderVersionTests(Stack stack) { }

    static SqlParameter P(string name, object value) => new SqlParameter(name, value);

    /// <summary>Nothing in the program writes votetitle rows: a title with its items at seq 1.., the right ones marked by '*'.</summary>
    static int Title(string title, params string[] items)
    {
        // SCOPE_IDENTITY comes back as a decimal, hence Convert.ToInt32. voteitems starts at the
        // item count, and answer starts empty.
        int id = Convert.ToInt32(Stack.Sql("insert into votetitle(title, voteitems, answer) values(@t, @n, '') select SCOPE_IDENTITY()", P("@t", title), P("@n", items.Length)));
        for (int i = 0; i < items.Length; i++)
            Stack.Sql("insert into voteitem(titleid, seq, content, link, isrightanswer) values(@id, @seq, @c, '', @r)",
                P("@id", id), P("@seq", i + 1), P("@c", items[i].TrimEnd('*')), P("@r", items[i].EndsWith("*") ? 1 : 0));
        return id;
    }

    /// <summary>
    /// column is pasted into the SQL text, so it must be a column name. ExecuteScalar gives null
    /// when no row matches.
    /// </summary>
    static object Item(int id, int seq, string column) =>
        Stack.Sql($"select {column} from voteitem where titleid=@id and seq=@seq", P("@id", id), P("@seq", seq));

    /// <summary>
    /// Matches generated names ending in "$field" in page order, so index i is the control in row
    /// i.
    /// </summary>
    static string[] Names(string html, string field) =>
        Regex.Matches(html, "name=\"([^\"]*\\$" + field + ")\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public void EditingSavesItemsTheNewItemAndTheAnswer()
    {
        int id = Title("old-edit", "red", "blue*");
        var admin = new Browser();
        // Pressing btnAdd adds a blank third row to the form without saving it.
        var page = admin.Post(admin.Get("AdmEditItems.aspx?id=" + id), "btnAdd");
        var content = Names(page, "txtContent");
        Assert.Equal(3, content.Length);
        Assert.Contains("value=\"blue\"", page);
        // Browser.Post never sends checkboxes by itself, so only rows 1 and 3 post cbRight "on".
        // Row 2's box stays unchecked even though "blue" was stored as right.
        admin.Post(page, "btnOK", (content[0], "crimson"), (Names(page, "txtLink")[0], "http://a/"), (Names(page, "cbRight")[0], "on"),
            (content[2], "green"), (Names(page, "cbRight")[2], "on"), ("ddlItems", "3"));
        // Location is the URL after redirects, so the save must have ended on AdmList.aspx.
        Assert.EndsWith("AdmList.aspx", admin.Location.AbsolutePath);
        Assert.Contains("AdmEditItems.aspx?id=" + id + "\"", admin.Html);
        Assert.Equal("crimson", Item(id, 1, "content"));
        Assert.Equal("http://a/", Item(id, 1, "link"));
        // The stored right flag was cleared because row 2's checkbox was not posted.
        Assert.Equal(0, Item(id, 2, "isrightanswer"));
        Assert.Equal("green", Item(id, 3, "content"));
        // answer holds one digit per item in seq order: rows 1 and 3 checked and row 2 unchecked
        // give "101".
        Assert.Equal("101", Stack.Sql("select answer from votetitle where id=@id", P("@id", id)));
        Assert.Equal(3, Stack.Sql("select voteitems from votetitle where id=@id", P("@id", id)));
    }

    [Fact]
    public void ChosenCountOutlivesAddingAnItem()
    {
        int id = Title("old-count", "a", "b", "c");
        var admin = new Browser();
        // ddlItems "2" goes out with btnAdd. btnOK then posts whatever option the returned page
        // marks selected, so the stored 2 shows the choice survived the add postback.
        admin.Post(admin.Post(admin.Get("AdmEditItems.aspx?id=" + id), "btnAdd", ("ddlItems", "2")), "btnOK");
        Assert.Equal(2, Stack.Sql("select voteitems from votetitle where id=@id", P("@id", id)));
    }

    [Fact]
    public void DeletingAStoredItemRemovesIt()
    {
        int id = Title("old-del", "one", "two");
        var admin = new Browser();
        // After deleting, only the first item remains, both on the page and in voteitem.
        admin.Post(admin.Get("AdmEditItems.aspx?id=" + id), "btnDel");
        Assert.Single(Names(admin.Html, "txtContent"));
        Assert.Equal(1, Stack.Sql("select count(*) from voteitem where titleid=@id", P("@id", id)));
        Assert.Equal("one", Item(id, 1, "content"));
    }

    [Fact]
    public void ShowResultListsTextAndCounts()
    {
        // Rows go into voteDetails directly, and the page is expected to render each one as
        // content-counts.
        Stack.Sql("insert into voteDetails(voteID, content, counts) values(@v, 'apples', 7); insert into voteDetails(voteID, content, counts) values(@v, 'pears', 3)", P("@v", 606));
        var html = new Browser().Get("showResult.aspx?voteid=606");
        Assert.Contains("apples-7", html);
        Assert.Contains("pears-3", html);
    }

    [Fact]
    public void EditingWithoutAnIdSaysTheParameterIsWrong()
    {
        Assert.Contains("参数错误", new Browser().Get("AdmEditItems.aspx"));
    }
}
