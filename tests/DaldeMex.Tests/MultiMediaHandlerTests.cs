/*
 * Checks that the media handler returns a stored file's bytes, or the file's thumbnail when
 * IsThumbnail=true, and that it falls back to the site's MissingFile image otherwise.
 */
using Xunit;

namespace DaldeMex.Tests
{
    public class MultiMediaHandlerTests
    {
        [Fact]
        public void ServesStoredFilesAndThumbnailsElseMissingFile()
        {
            Browser browser = new Browser();
            byte[] missingFile = Browser.AppFile("Images/MissingFile.png");

            Assert.Equal(Browser.AppFile("App_Data/Media/Panel.png"), browser.GetBytes("MultiMediaHandler.ashx?MediaFileName=Panel.png"));
            Assert.Equal(Browser.AppFile("App_Data/Media/Setup.mp4"), browser.GetBytes("MultiMediaHandler.ashx?MediaFileName=Setup.mp4"));
            Assert.Equal(Browser.AppFile("App_Data/Media/Thumbnails/Setup.mp4.png"),
                         browser.GetBytes("MultiMediaHandler.ashx?MediaFileName=Setup.mp4&IsThumbnail=true"));
            // An unknown name, an empty name and a .dxf name all get the same placeholder bytes.
            Assert.Equal(missingFile, browser.GetBytes("MultiMediaHandler.ashx?MediaFileName=Unknown.png"));
            Assert.Equal(missingFile, browser.GetBytes("MultiMediaHandler.ashx?MediaFileName="));
            Assert.Equal(missingFile, browser.GetBytes("MultiMediaHandler.ashx?MediaFileName=Part.dxf"));
        }
    }
}
