/*
 * Checks the two movie pages: each lists its content type's movies as thumbnails, plays the first
 * on load and plays a clicked one next. Thumbnails reads each image button's MediaFileName in
 * order. AssertPlays checks the video tag and the description, and that the file served from /Temp
 * equals the copy under App_Data/Media byte for byte. Each test first removes every .mp4 from
 * Temp, so the page itself must write the movie there.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DaldeMex.Tests
{
    public class MoviePageTests
    {
        private static string[] Thumbnails(string page)
        {
            // The name runs up to the first ampersand, which the page renders as &amp; before
            // IsThumbnail.
            return Regex.Matches(page, "<input type=\"image\" name=\"ThumbnailList[^>]*MediaFileName=([^&]*)&amp;IsThumbnail=true\"").Cast<Match>()
                .Select(m => m.Groups[1].Value).ToArray();
        }

        // The page plays the movie: extracted from the database into /Temp, served there, with its description.
        private static void AssertPlays(Browser browser, string page, string movie, string longDescription, string muted = "")
        {
            // muted is inserted at the end of the tag: empty for DemoMovies and the muted
            // attribute for PreLoadMovieMuted.
            Assert.Contains("<video id=\"VideoPlayer\" autoplay=\"autoplay\" controls=\"controls\" src=\"/Temp/" + movie + "\"" + muted + ">", page);
            Assert.Contains("<span id=\"LongDesc\">" + longDescription + "</span>", page);
            Assert.Equal(Browser.AppFile("App_Data/Media/" + movie), browser.GetBytes("Temp/" + movie));
        }

        private static void DeleteTempMovies()
        {
            foreach (string movie in Directory.GetFiles(Path.Combine(Browser.AppPath, "Temp"), "*.mp4"))
            {
                File.Delete(movie);
            }
        }

        [Fact]
        public void DemoMoviesPlaysTheFirstMovieOfItsContentTypeThenTheClickedOne()
        {
            DeleteTempMovies();
            Browser browser = new Browser();
            string page = browser.Get("DemoMovies.aspx?ContentType=Watch%20Me");
            Assert.Equal(new[] { "Setup.mp4", "Run.mp4" }, Thumbnails(page));
            AssertPlays(browser, page, "Setup.mp4", "Set up the machine before the first part.");

            // ctl01 is the second item of the list, so this plays Run.mp4.
            page = browser.Click("ThumbnailList$ctl01$ThumbNail1");
            AssertPlays(browser, page, "Run.mp4", "Load a program and run it from the first block.");

            page = browser.Get("DemoMovies.aspx?ContentType=Nothing");
            Assert.Empty(Thumbnails(page));
            Assert.DoesNotContain("<video", page);
            // The session keeps the unknown content type, so a bare visit still lists nothing,
            // while a new session gets the Watch Me movies.
            Assert.Empty(Thumbnails(browser.Get("DemoMovies.aspx")));
            Assert.Equal(new[] { "Setup.mp4", "Run.mp4" }, Thumbnails(new Browser().Get("DemoMovies.aspx")));
        }

        [Fact]
        public void PreLoadMovieMutedPlaysMutedWatchMeMillByDefault()
        {
            DeleteTempMovies();
            Browser browser = new Browser();
            string page = browser.Get("PreLoadMovieMuted.aspx");
            Assert.Equal(new[] { "ToolOffset.mp4", "Run.mp4" }, Thumbnails(page));
            AssertPlays(browser, page, "ToolOffset.mp4", "Touch off a tool and store its offset.", " muted=\"Muted\"");

            page = browser.Click("ThumbnailList$ctl01$ThumbNail1");
            // The same Run.mp4 carries a different description here than in DemoMovies.
            AssertPlays(browser, page, "Run.mp4", "Run the program and watch the DRO.", " muted=\"Muted\"");
        }
    }
}
