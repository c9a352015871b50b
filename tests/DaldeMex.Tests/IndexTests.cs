/*
 * Checks the index page's topic list for a machine type, its keyword and search-word filters, and
 * how the session carries these filters to later visits. Rows turns a page into its group headers
 * and topic IDs in display order. Keywords reads the values of the keyword check boxes, or only
 * those whose next rendered attribute is a given state such as checked or disabled. Each test
 * makes a new Browser, so each starts with a new session.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DaldeMex.Tests
{
    public class IndexTests
    {
        /// <summary>
        /// The list shown to a session that has never passed a MachineType, so the default machine
        /// type's topics, which differ from Lathe's.
        /// </summary>
        private static readonly string[] MillTopics = { "Group A - General", "3", "2", "Group C - DRO", "4", "Group G - Setup", "1", "Group H - Run", "5" };

        // The list as shown: each group row's text and each topic link's ID, in order.
        private static string[] Rows(string page)
        {
            // Either alternative of the pattern matches. Groups[1].Success tells a group header
            // from a topic link, so headers and IDs come out interleaved, e.g. "Group A -
            // General", "6".
            return Regex.Matches(page, "GroupHeaderStyle\">([^<]*)|href=\"TopicView.aspx\\?ID=(\\d+)\"").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
        }

        private static string[] Keywords(string page, string state = "")
        {
            // state is placed right after the name attribute, so "checked" only counts when it is
            // the next attribute. Values are trimmed because the page renders them padded, as the
            // posted "  Tools" below shows.
            return Regex.Matches(page, "name=\"chklistKeywords\\$\\d+\" " + state + "[^>]*value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => m.Groups[1].Value.Trim()).ToArray();
        }

        [Fact]
        public void ListsTheMachineTypesTopicsByGroupAndKeepsItInTheSession()
        {
            Browser browser = new Browser();
            string page = browser.Get("IXDEZO_Index.aspx?MachineType=Lathe");
            Assert.Contains("<th scope=\"col\">IXDEZO Index (Featured Topics)</th>", page);
            Assert.Equal(new[] { "Group A - General", "6", "Group G - Setup", "7", "Group H - Run", "8" }, Rows(page));
            // A second visit without query parameters shows the same Lathe list, so the session
            // keeps the machine type.
            Assert.Equal(Rows(page), Rows(browser.Get("IXDEZO_Index.aspx")));

            // A new session without a machine type gets the default list.
            Assert.Equal(MillTopics, Rows(new Browser().Get("IXDEZO_Index.aspx")));
        }

        [Fact]
        public void KeywordsFilterTheListAndShowAllListsEveryTopic()
        {
            Browser browser = new Browser();
            string page = browser.Get("IXDEZO_Index.aspx?MachineType=Lathe&KeyWords=Tools|Basics");
            // KeyWords is split on the pipe into check boxes. None is checked, yet the list is
            // already narrowed to topics with Tools or Basics.
            Assert.Equal(new[] { "Tools", "Basics" }, Keywords(page));
            Assert.Empty(Keywords(page, "checked"));
            Assert.Equal(new[] { "Group A - General", "6", "Group G - Setup", "7" }, Rows(page));

            // Posts the check of the first box, sending its value as rendered, with the leading
            // spaces.
            page = browser.Post("__EVENTTARGET", "chklistKeywords$0", "chklistKeywords$0", "  Tools");
            Assert.Equal(new[] { "Tools" }, Keywords(page, "checked"));
            Assert.Equal(new[] { "Group G - Setup", "7" }, Rows(page));

            // A later visit keeps the checked keywords; new keywords start unchecked.
            page = browser.Get("IXDEZO_Index.aspx");
            Assert.Equal(new[] { "Tools" }, Keywords(page, "checked"));
            Assert.Equal(new[] { "Group G - Setup", "7" }, Rows(page));
            // A new KeyWords list replaces the session's boxes, so nothing is checked and the list
            // becomes the topics with Run or Tools.
            page = browser.Get("IXDEZO_Index.aspx?KeyWords=Run|Tools");
            Assert.Empty(Keywords(page, "checked"));
            Assert.Equal(new[] { "Group G - Setup", "7", "Group H - Run", "8" }, Rows(page));

            // Show all overrides the keywords: every Lathe topic is listed and the keyword boxes
            // are disabled, even though Tools is still checked.
            page = browser.Post("__EVENTTARGET", "chkShowAllTopics", "chkShowAllTopics", "on", "chklistKeywords$1", "  Tools");
            Assert.Contains("<th scope=\"col\">IXDEZO Index (All Topics)</th>", page);
            Assert.Equal(new[] { "Group A - General", "6", "Group G - Setup", "7", "Group H - Run", "8" }, Rows(page));
            Assert.Contains("<table id=\"chklistKeywords\" class=\"aspNetDisabled\" style=\"color:Gray;\">", page);
            // Two boxes, from the Run|Tools list of the last Get.
            Assert.Equal(2, Keywords(page, "disabled").Length);
        }

        [Fact]
        public void SearchWordListsMatchingTopicsAlongWithKeywordsUntilCleared()
        {
            Browser browser = new Browser();
            browser.Get("IXDEZO_Index.aspx");
            // The title echoes the search word HTML-encoded, so the apostrophe appears as &#39;.
            string page = browser.Post("__EVENTTARGET", "txtSearchText", "txtSearchText", "don't");
            Assert.Contains("IXDEZO Index (Featured Topics that contain \"don&#39;t\")", page);
            Assert.Equal(new[] { "Group A - General", "2" }, Rows(page));

            // Title, step title, bullets or keyword; with keywords, both must hold.
            page = browser.Get("IXDEZO_Index.aspx?SearchWord=offset");
            Assert.Contains("value=\"offset\"", page);
            Assert.Equal(new[] { "Group G - Setup", "1" }, Rows(page));
            Assert.Equal(new[] { "Group A - General", "2", "Group C - DRO", "4" }, Rows(browser.Get("IXDEZO_Index.aspx?SearchWord=jog")));
            // Without the search word, DRO|Tools lists topics 4 and 1, as shown after clearing
            // below. Adding "zero" keeps only topic 4.
            Assert.Equal(new[] { "Group C - DRO", "4" }, Rows(browser.Get("IXDEZO_Index.aspx?KeyWords=DRO|Tools&SearchWord=zero")));

            // Clear drops the search word even though "zero" is still posted in the text box,
            // while the keyword filter stays.
            page = browser.Post("cmdClearSearchText", "Clear", "hidSourceID", "cmdClearSearchText", "txtSearchText", "zero");
            Assert.Contains("IXDEZO Index (Featured Topics)", page);
            Assert.DoesNotContain("value=\"zero\"", page);
            Assert.Equal(new[] { "Group C - DRO", "4", "Group G - Setup", "1" }, Rows(page));
        }

        [Fact]
        public void LoadingIndexOrMoviePagesDeletesTempFilesButTextAndMovies()
        {
            // Temp must already exist under the site folder and hold ReadMe.txt.
            string temp = Path.Combine(Browser.AppPath, "Temp");
            foreach (string page in new[] { "IXDEZO_Index.aspx", "DemoMovies.aspx", "PreLoadMovieMuted.aspx" })
            {
                // Both files are written again before each page, so each of the three pages is
                // checked on its own.
                File.WriteAllText(Path.Combine(temp, "left.tmp"), "");
                File.WriteAllText(Path.Combine(temp, "kept.mov"), "");
                new Browser().Get(page);
                Assert.False(File.Exists(Path.Combine(temp, "left.tmp")), page);
                Assert.True(File.Exists(Path.Combine(temp, "kept.mov")), page);
                Assert.True(File.Exists(Path.Combine(temp, "ReadMe.txt")), page);
            }
            // Removes the .mov file the test added, since no page load deletes it.
            File.Delete(Path.Combine(temp, "kept.mov"));
        }
    }
}
