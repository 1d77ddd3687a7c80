/*
 * Drives the database tool page's install, clear, backup and temp-clearing buttons and checks
 * their effects on the tables and the site's folders.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[Collection("stack")]
public class DbToolTests
{
    readonly Stack stack;
    public DbToolTests(Stack stack) { this.stack = stack; }

    [Fact]
    public void InstallTwiceMakesTheTables()
    {
        // Sum of the highest subject and candidate ids before the reinstall, 0 for empty tables.
        int used = Convert.ToInt32(Stack.Sql("select coalesce(max(id), 0) from vote_subject")) + Convert.ToInt32(Stack.Sql("select coalesce(max(id), 0) from vote_candidate"));
        var admin = new Browser();
        admin.Post(admin.Get("Admin/DB_Tool.aspx"), "btn_install");
        Assert.Contains("alert(", admin.Html);
        Assert.Equal(0, Stack.Sql("select count(*) from vote_subject"));
        // Install must leave exactly nine user tables.
        Assert.Equal(9, Stack.Sql("select count(*) from sysobjects where type='U'"));
        // The site keeps the pages of a sid for a minute: ids restarted at 1 would show later tests what earlier ones left.
        Stack.Sql(string.Concat(Enumerable.Repeat("insert into vote_subject(votename) values('') insert into vote_candidate(username) values('') ", used)) + "delete from vote_subject delete from vote_candidate");
    }

    [Fact]
    public void ClearDataEmptiesOnlyTablesNotKept()
    {
        Stack.Sql("insert into vote_users(username) values('kept'); insert into vote_ip_block(ip) values('1.2.3.4')");
        var admin = new Browser();
        admin.Post(admin.Get("Admin/DB_Tool.aspx"), "btn_del");
        // Clearing empties vote_ip_block but keeps vote_users.
        Assert.Equal(0, Stack.Sql("select count(*) from vote_ip_block"));
        Assert.NotEqual(0, Stack.Sql("select count(*) from vote_users where username='kept'"));
    }

    [Fact]
    public void BackupWritesTheDataAndClearTempEmptiesTemp()
    {
        Stack.Sql("insert into vote_users(username) values('inbackup')");
        var admin = new Browser();
        admin.Post(admin.Get("Admin/DB_Tool.aspx"), "btn_back");
        // Single fails unless dbback holds exactly one file.
        var backup = Directory.GetFiles(Path.Combine(stack.Site, "dbback")).Single();
        Assert.Contains("inbackup", File.ReadAllText(backup));

        File.WriteAllText(Path.Combine(stack.Site, "temp", "upload.xls"), "x");
        admin.Post(admin.Get("Admin/DB_Tool.aspx"), "btn_clear");
        // The stray upload.xls must be gone, with temp left empty.
        Assert.Empty(Directory.GetFiles(Path.Combine(stack.Site, "temp")));
    }
}
