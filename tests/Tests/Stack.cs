/*
 * Starts a private copy of the whole application once per test collection and shuts it down
 * afterwards. The constructor copies the site and the poll example into a temporary directory and
 * points their web.config files at this stack's SQL port. It then runs start.sh and installs the
 * database through the admin page. Sql runs scalar queries against any of the stack's databases.
 * Browser imitates a user: it keeps cookies, remembers the last URL and re-posts ASP.NET forms
 * with their hidden fields.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The whole stack, started by start.sh on a copy of the site, on ports and databases of its own.</summary>
public class Stack : IDisposable
{
    /// <summary>
    /// Five levels up from the test binaries' directory is the repository root holding src,
    /// examples and start.sh.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
    /// <summary>
    /// Eight random hex characters keep parallel or leftover runs in separate directories.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "vote-test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
    public string Site => Path.Combine(Dir, "site");
    /// <summary>The stack's first port (VOTE_TEST_PORT, 18080): the site, then the example, then the SQL Server stand-in.</summary>
    public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("VOTE_TEST_PORT") ?? "18080");
    public static readonly string Url = $"http://127.0.0.1:{Port}/", PollUrl = $"http://127.0.0.1:{Port + 1}/";
    public static readonly string ConnectionString = $"Data Source=127.0.0.1,{Port + 2};Initial Catalog=vote;User ID=vote;Password=vote";

    /// <summary>
    /// The order matters: the site must be copied before start.sh serves it, and it must be serving
    /// before btn_install can create the tables the tests use.
    /// </summary>
    public Stack()
    {
        Directory.CreateDirectory(Dir);
        Copy(Path.Combine(Root, "src/Vote"), Site);
        Copy(Path.Combine(Root, "examples/Poll"), Path.Combine(Dir, "poll"));
        Run("start");
        var admin = new Browser();
        admin.Post(admin.Get("Admin/DB_Tool.aspx"), "btn_install");
    }

    static void Copy(string from, string to)
    {
        // A missing source directory is skipped, so that part of the stack is simply not copied.
        if (!Directory.Exists(from)) return;
        Process.Start("cp", $"-r \"{from}\" \"{to}\"").WaitForExit();
        var config = Path.Combine(to, "web.config");
        // The site configs name port 1433. Rewriting it to Port + 2 sends them to this stack's
        // database server.
        if (File.Exists(config)) File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1,1433;", $"127.0.0.1,{Port + 2};"));
    }

    void Run(string arg)
    {
        var start = new ProcessStartInfo("bash", $"\"{Root}/start.sh\" {arg}") { UseShellExecute = false };
        start.EnvironmentVariables["SITE_DIR"] = Site;
        start.EnvironmentVariables["POLL_DIR"] = Path.Combine(Dir, "poll");
        start.EnvironmentVariables["HTTP_PORT"] = Port.ToString();
        start.EnvironmentVariables["POLL_PORT"] = (Port + 1).ToString();
        start.EnvironmentVariables["SQL_PORT"] = (Port + 2).ToString();
        // The prefix keys database names by port, so stacks on different ports do not share data.
        start.EnvironmentVariables["DB_PREFIX"] = "test" + Port + "_";
        start.EnvironmentVariables["RUN_DIR"] = Path.Combine(Dir, "run");
        // Blocks until start.sh returns, so start or stop has finished before the caller goes on.
        using (var p = Process.Start(start)) p.WaitForExit();
    }

    public static object Sql(string sql, params SqlParameter[] parameters) => Sql("vote", sql, parameters);

    /// <summary>The first value of sql, run on that database of the test stand-in.</summary>
    public static object Sql(string database, string sql, params SqlParameter[] parameters)
    {
        // Swapping the catalog lets the same credentials reach another database, such as "poll".
        using (var conn = new SqlConnection(ConnectionString.Replace("Catalog=vote", "Catalog=" + database)))
        {
            conn.Open();
            var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddRange(parameters);
            // Returns the first column of the first row, or null when there are no rows.
            return cmd.ExecuteScalar();
        }
    }

    /// <summary>
    /// Stops the processes before deleting the directory they run from.
    /// </summary>
    public void Dispose()
    {
        Run("stop");
        Directory.Delete(Dir, true);
    }
}

/// <summary>
/// xUnit builds one Stack for every class in the "stack" collection and disposes it after the last
/// of them.
/// </summary>
[CollectionDefinition("stack")]
public class StackCollection : ICollectionFixture<Stack> { }

/// <summary>A user's browser: keeps cookies, posts forms back with their hidden fields.</summary>
public class Browser
{
    readonly HttpClient client;
    public readonly CookieContainer Cookies = new CookieContainer();
    public string Html { get; private set; }
    public Uri Location { get; private set; }

    public Browser(string baseUrl = null)
    {
        // The handler shares Cookies, so the session and poll cookies persist across requests. The
        // base address defaults to the main site.
        client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(baseUrl ?? Stack.Url) };
    }

    public string Get(string url) => Send(new HttpRequestMessage(HttpMethod.Get, url));

    /// <summary>Posts the form of the last page: its inputs and the picked option of each list, then fields, then the button (or a __doPostBack target).</summary>
    public string Post(string page, string button, params (string name, string value)[] fields)
    {
        var form = new Dictionary<string, string>();
        // Text and hidden inputs such as the view state are kept. Buttons are dropped so only the
        // pressed one is sent, and checkboxes and radios are dropped so that only fields the
        // caller passes are posted.
        foreach (Match m in Regex.Matches(page, "<input[^>]*>"))
        {
            string Attr(string a) => WebUtility.HtmlDecode(Regex.Match(m.Value, a + "=\"([^\"]*)\"").Groups[1].Value);
            var type = Attr("type");
            if (Attr("name") != "" && type != "submit" && type != "image" && type != "checkbox" && type != "radio")
                form[Attr("name")] = Attr("value");
        }
        foreach (Match s in Regex.Matches(page, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            // Like a browser, the selected option is taken, or failing that the first option.
            var o = Regex.Match(s.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            if (!o.Success) o = Regex.Match(s.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
            if (o.Success) form[WebUtility.HtmlDecode(s.Groups[1].Value)] = WebUtility.HtmlDecode(o.Groups[1].Value);
        }
        // Caller fields are applied last, so they override values read from the page.
        foreach (var f in fields) form[f.name] = f.value;
        // "$name" raises a __doPostBack event for that control. An empty button posts the form
        // with no button.
        if (button.StartsWith("$")) form["__EVENTTARGET"] = button.Substring(1);
        else if (button != "") form[button] = "x";
        // The action is resolved against Location, the last response's URL, so Post must follow a
        // Get or another Post.
        var action = WebUtility.HtmlDecode(Regex.Match(page, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        var request = new HttpRequestMessage(HttpMethod.Post, new Uri(Location, action))
        {
            Content = new FormUrlEncodedContent(form)
        };
        return Send(request);
    }

    string Send(HttpRequestMessage request)
    {
        var response = client.SendAsync(request).Result;
        // RequestUri is the final URL after any redirect the handler followed.
        Location = response.RequestMessage.RequestUri;
        return Html = response.Content.ReadAsStringAsync().Result;
    }
}
