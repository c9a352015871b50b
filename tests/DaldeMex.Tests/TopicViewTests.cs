/*
 * Checks the topic page. It pages through a topic's steps with the previous and next buttons,
 * renders nested bullets with the session's search word highlighted, and shows a thumbnail that a
 * click swaps for the full image or a movie player. Next is the next button inside the FormView,
 * and Highlighted is the opening tag the page puts around each match. Movies are extracted to Temp
 * on click, so the test deletes them first to see the page write them.
 */
using System.IO;
using Xunit;

namespace DaldeMex.Tests
{
    public class TopicViewTests
    {
        private const string Next = "FormView1$ctl01$NextButton";
        private const string Highlighted = "<span style=\"background-color:#FFFF00\">";

        [Fact]
        public void PagesThroughTheStepsWithNestedBulletsAndTheSearchWordHighlighted()
        {
            Browser browser = new Browser();
            // Sets the search word in the session through the index page. The highlight keeps the
            // text's own case, Offset and offset, though the word was OFFSET.
            browser.Get("IXDEZO_Index.aspx?SearchWord=OFFSET");
            string page = browser.Get("TopicView.aspx?ID=1");
            Assert.Contains("<h2>Select the tool</h2>", page);
            // The nested list sits inside the outer ul, right after the item it belongs to, and
            // its items keep a leading tab.
            Assert.Contains("<ul><li>Press TOOL</li><ul><li>\tType the tool number</li><li>\tPress ENTER</li></ul>" +
                            "<li>The " + Highlighted + "Offset</span> page opens</li></ul>", page);
            // The gray previous icon marks the first step, as the gray next icon marks the last.
            Assert.Contains("src=\"Images/previous-icon-gray.png\"", page);
            Assert.Contains("src=\"Images/next-icon.png\"", page);

            page = browser.Click(Next);
            Assert.Contains("<h2>Touch off</h2>", page);
            Assert.Contains("<li>Press TEACH to store the " + Highlighted + "offset</span></li><ul><li>\tThe " + Highlighted + "offset</span> is", page);
            Assert.Contains("src=\"Images/previous-icon.png\"", page);
            Assert.Contains("src=\"Images/next-icon.png\"", page);

            page = browser.Click(Next);
            Assert.Contains("<h2>Check the offset</h2>", page);
            Assert.Contains("src=\"Images/next-icon-gray.png\"", page);
        }

        [Fact]
        public void ThumbnailShowsTheImageOrPlaysTheMovieExtractedToTemp()
        {
            // File.Delete does nothing when the file is absent, so this also works on a Temp that
            // holds neither movie.
            File.Delete(Path.Combine(Browser.AppPath, "Temp", "ToolOffset.mp4"));
            File.Delete(Path.Combine(Browser.AppPath, "Temp", "Threading.mp4"));
            Browser browser = new Browser();
            string page = browser.Get("TopicView.aspx?ID=1");
            // An image step first shows its thumbnail with IsThumbnail=False; the click then shows
            // the full image without that parameter.
            Assert.Contains("<img id=\"FormView1_ImageMain\" src=\"MultiMediaHandler.ashx?MediaFileName=Offset.jpg&amp;IsThumbnail=False\"", page);
            page = browser.Click("FormView1$ThumbNail");
            Assert.Contains("<img id=\"FormView1_ImageMain\" src=\"MultiMediaHandler.ashx?MediaFileName=Offset.jpg\"", page);

            page = browser.Click(Next);
            Assert.Contains("<img id=\"FormView1_ImageMain\" src=\"MultiMediaHandler.ashx?MediaFileName=ToolOffset.mp4&amp;IsThumbnail=True\"", page);
            page = browser.Click("FormView1$ThumbNail");
            // For a movie, the click replaces the image with a player on the copy written to Temp,
            // which equals the stored movie both on disk and as served.
            Assert.Contains("<video id=\"FormView1_VideoPlayer\" controls=\"controls\" src=\"/Temp/ToolOffset.mp4\">", page);
            Assert.DoesNotContain("FormView1_ImageMain", page);
            Assert.Equal(Browser.AppFile("App_Data/Media/ToolOffset.mp4"), Browser.AppFile("Temp/ToolOffset.mp4"));
            Assert.Equal(Browser.AppFile("App_Data/Media/ToolOffset.mp4"), browser.GetBytes("Temp/ToolOffset.mp4"));

            page = browser.Click(Next);
            // A step with no media gets an empty name, and the handler answers it with the
            // placeholder.
            Assert.Contains("<img id=\"FormView1_ImageMain\" src=\"MultiMediaHandler.ashx?MediaFileName=&amp;IsThumbnail=False\"", page);
            Assert.Equal(Browser.AppFile("Images/MissingFile.png"), browser.GetBytes("MultiMediaHandler.ashx?MediaFileName=&IsThumbnail=False"));

            // A movie that the database does not hold leaves no empty file in Temp for later requests to serve.
            browser.Get("TopicView.aspx?ID=8");
            page = browser.Click("FormView1$ThumbNail");
            Assert.Contains("<video id=\"FormView1_VideoPlayer\" controls=\"controls\" src=\"/Temp/Threading.mp4\">", page);
            // The player still points at Temp/Threading.mp4, but no file is written for it.
            Assert.False(File.Exists(Path.Combine(Browser.AppPath, "Temp", "Threading.mp4")));
        }
    }
}
