/*
 * Tests the poll control classes without the web stack. PollDetails is built from an XML document
 * and its fields are checked. ProgressBar is rendered to a string and its cells are counted.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Xml;
using Microsoft;
using Xunit;

public class PollControlTests
{
    [Fact]
    public void PollDetailsReadsNameKeyQuestionAndChoices()
    {
        var dom = new XmlDocument();
        dom.LoadXml("<Poll name='p1' connectionAppSettingKey='db'><Question>Best?</Question><Choices><B>Bee</B><A>Ay</A></Choices></Poll>");
        var poll = new PollDetails(dom);
        Assert.Equal("p1", poll.Name);
        Assert.Equal("db", poll.ConnectionAppSettingKey);
        Assert.Equal("Best?", poll.Question);
        // Choices come back ordered by key, A then B, although the XML lists B first.
        Assert.Equal(new object[] { "A", "B" }, poll.Choices.Keys);
        Assert.Equal("Bee", poll.Choices["B"]);
    }

    /// <summary>
    /// Out-of-range percentages are clamped to 0..100. The 20 cells are filled one per five
    /// percent: 100 gives 20, and 42 gives 8.
    /// </summary>
    [Theory]
    [InlineData(150, 100, 20)]
    [InlineData(-5, 0, 0)]
    [InlineData(42, 42, 8)]
    public void ProgressBarKeepsBoundsAndFillsOneCellPerFivePercent(int given, int kept, int filled)
    {
        var bar = new ProgressBar { PercentageOfProgress = given };
        Assert.Equal(kept, bar.PercentageOfProgress);
        var html = new StringWriter();
        bar.RenderControl(new HtmlTextWriter(html));
        Assert.Equal(20, Regex.Matches(html.ToString(), "<td").Count);
        Assert.Equal(filled, Regex.Matches(html.ToString(), "background-color:Blue").Count);
    }
}
