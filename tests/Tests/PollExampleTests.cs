/*
 * Exercises the poll example site on its own port through a browser that keeps cookies. Votes
 * reads the vote totals from the "poll" database. Each test measures before and after, because the
 * shared stack keeps votes from other tests. Input finds generated field names in the page so a
 * form can be posted without knowing them beforehand. Cookie reads the per-poll cookie that
 * records a user's vote, which decides whether the choices or the results are shown.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The Microsoft Vote control on the example site examples/Poll (poll.xml, poll.sql).</summary>
[Collection("stack")]
public class PollExampleTests
{
    public PollExampleTests(Stack stack) { }

    static int Votes(string vote)
    {
        // "%" as the pattern sums every choice of the languages poll.
        var n = Stack.Sql("poll", "select sum(VoteCount) from Poll where PollName='languages' and Vote like @v", new SqlParameter("@v", vote));
        // sum over no rows is NULL, which arrives as DBNull and counts as 0.
        return n is DBNull ? 0 : Convert.ToInt32(n);
    }

    /// <summary>The name of the first input of that type.</summary>
    static string Input(string html, string type) =>
        Regex.Match(Regex.Match(html, "<input[^>]*type=\"" + type + "\"[^>]*>").Value, "name=\"([^\"]*)\"").Groups[1].Value;

    /// <summary>
    /// Returns null when the user has not voted, since no ASPNETPoll_languages cookie was set.
    /// </summary>
    static string Cookie(Browser b) => b.Cookies.GetCookies(new Uri(Stack.PollUrl))["ASPNETPoll_languages"]?.Value;

    [Fact]
    public void TheQuestionAndChoicesShow()
    {
        var html = new Browser(Stack.PollUrl).Get("");
        Assert.Contains("Which language do you write most?", html);
        Assert.Equal(new[] { "CSharp", "FSharp", "VB" }, Regex.Matches(html, "type=\"radio\"[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        Assert.Contains("Visual Basic", html);
    }

    [Fact]
    public void AVoteCountsSetsTheCookieAndShowsTheResults()
    {
        int before = Votes("FSharp");
        var user = new Browser(Stack.PollUrl);
        var page = user.Get("");
        // The radio value is posted explicitly, because Browser.Post skips radio inputs.
        user.Post(page, Input(page, "submit"), (Input(page, "radio"), "FSharp"));
        Assert.Equal(before + 1, Votes("FSharp"));
        Assert.Equal("FSharp", Cookie(user));
        Assert.Matches(@"\(\d+(\.\d)?%\)", user.Html);
        Assert.Contains("background-color:Green", user.Html);
        var again = user.Get("");
        // The return visit shows the choice's display text rather than its value, and no radio
        // buttons are offered.
        Assert.Contains("Your vote: <b>F#</b>", again);
        Assert.DoesNotContain("type=\"radio\"", again);
    }

    [Fact]
    public void NothingChosenRecordsNothing()
    {
        int before = Votes("%");
        var user = new Browser(Stack.PollUrl);
        var page = user.Get("");
        // Only the submit button is posted, with no radio value. No count changes, no cookie is
        // set, and the choices stay on the page.
        user.Post(page, Input(page, "submit"));
        Assert.Equal(before, Votes("%"));
        Assert.Null(Cookie(user));
        Assert.Contains("type=\"radio\"", user.Html);
    }
}
