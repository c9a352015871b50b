/*
 * Supplies the helpers the TopicView markup calls while FormView1 shows one topic record per page.
 * Long descriptions become nested HTML bullet lists, with the session's SearchWord wrapped in
 * yellow spans. Media names are classed as image or movie by extension. A thumbnail click shows
 * either an image served through MultiMediaHandler.ashx or a video whose bytes are first copied
 * from the Access database into /Temp. The previous and next icons turn gray on the first and last
 * FormView page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;


using System.Data.OleDb;
using DaldeMex;

using System.Text.RegularExpressions;

namespace DaldeMex
{
    public partial class TopicView : System.Web.UI.Page
    {
        protected bool toggleIcon = false;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected string HighLight(string data)
        {
            // SearchWord is read from the session on every call, so each line of a list is
            // highlighted with the word current at render time.
            Object wordToHiliteObj = Session["SearchWord"];

            if (wordToHiliteObj != null)
            {
                String wordToHilite = wordToHiliteObj.ToString();
                return HighlightText(data, wordToHilite);
            }
            else
            {
                return data;
            }
        }
        protected string GenerateBulletList(Object data)
        {
             string retVal;
             int level = 0;

             string longDescription = (string)data;
             // Environment.NewLine is used as a regex pattern; "\r\n" holds no special characters,
             // so it splits on that exact sequence.
             string[] lines = Regex.Split(longDescription, Environment.NewLine);

            retVal = "<ul>";
            foreach (string rawLine in lines)
            {
                // Blank lines and lines of only trailing whitespace are skipped below, so they
                // never produce an empty item.
                string  line = rawLine.TrimEnd();   // only trim right side, left could have a '\t' 
                if (line.Length > 0)
                {
                    line =  HighLight(line);
                    // Only one nesting level exists: any tab-led line goes into a single inner
                    // list. "A", "\tB", "\tC", "D" become
                    // <ul><li>A</li><ul><li>\tB</li><li>\tC</li></ul><li>D</li></ul>, with the tab
                    // kept inside the item text.
                    if (line.StartsWith("\t"))
                    {
                        if (level == 0)
                        {
                            level++;
                            retVal += "<ul>";
                        }
                        retVal += "<li>" + line + "</li>";
                    }
                    else    // in this case line does not start with a tab
                    { 
                        if (level == 1)
                        {
                            retVal += "</ul>";
                            level--;
                        }
                        retVal += "<li>" + line + "</li>";
                    }
                }
            }
            // Closes an inner list that was still open when the text ended on a tab-led line.
            if (level == 1)
            {
                retVal += "</ul>";
                level--;
            }
            retVal += "</ul>";
            return retVal;
        }



        protected bool IsAnImageFile(Object data)
        {
            if (data is DBNull)
                return false;
            else
            {
                string MediaFileName = (string)data;
                string ext = Path.GetExtension(MediaFileName).ToLower();
                // The extension is lowercased, so "Photo.PNG" counts as an image; .jpeg and .gif
                // do not.
                if ((ext == ".jpg") || (ext == ".png"))
                    return true;
                else
                    return false;
            }
        }

        protected bool IsAnMovieFile(object data)
        {
            if (data is DBNull)
                return false;
            else
            {
                string MediaFileName = (string)data;
                string ext = Path.GetExtension(MediaFileName).ToLower();
                if ((ext == ".mp4") || (ext == ".mov"))
                    return true;
                else
                    return false;
            }
        }


        protected string GetFileName(Object data)
        {

            string movieName = "";
            if (!(data is DBNull))
            {
                string filePath = (string)data;
                // Only the name part is kept: "C:\media\a.mp4" gives "/Movies/a.mp4", and DBNull
                // gives "".
                movieName = "/Movies/" + System.IO.Path.GetFileName(filePath);
            }

            return movieName;
        }


        protected void ThumbNail_Click(object sender, ImageClickEventArgs e)
        {
            string[] commandArgs = ((ImageButton)sender).CommandArgument.Split(new char[] { '&' });

            string theFile = commandArgs[0];

            Image theImage = (Image)FormView1.FindControl("ImageMain");
            PlaceHolder thePlaceHolder = (PlaceHolder)FormView1.FindControl("PlaceHolderVideo");
            HtmlControl theVideoPlayer = (HtmlControl)thePlaceHolder.FindControl("VideoPlayer");

            //Update the image                            
            if (IsAnImageFile(theFile) || (theFile.Length == 0))
            {
               theImage.ImageUrl = "~/MultiMediaHandler.ashx?MediaFileName=" + theFile;
               theImage.Visible = true;
               thePlaceHolder.Visible = false;
            }
            // A name that is neither image nor movie, and not empty, leaves both controls as they
            // were.
            if (IsAnMovieFile(theFile))
            {
              string movieUrl = GetMovieFromDb(theFile);
              theVideoPlayer.Attributes["src"] = movieUrl;
              thePlaceHolder.Visible = true;
              theImage.Visible = false;
            }
        }

        protected string GetPreviousBtnIcon()
        {
            // PageIndex is zero-based, so page 0 gets the gray previous icon.
            if (FormView1.PageIndex == 0)
                return ("~/Images/previous-icon-gray.png");
            else
                return ("~/Images/previous-icon.png");
        }

        protected string GetNextBtnIcon()
        {
            // The last page is PageCount - 1, where the gray next icon is returned.
            if (FormView1.PageIndex == FormView1.PageCount - 1)
                return ("~/Images/next-icon-gray.png");
            else
                return ("~/Images/next-icon.png");
        }

        protected string GetMovieFromDb(object data)
        {
            if ((data is DBNull) || !IsAnMovieFile(data))
                return "";
            else
            {
                string filePath = (string)data;
                SaveMovieToFile(filePath);
                // Uses only the name part, matching the file SaveMovieToFile wrote under /Temp.
                string movieUrl = "/Temp/" + Path.GetFileName(filePath);
                return movieUrl;
            }
        }

        protected void SaveMovieToFile(string filePath)
        {
            string tempPath = Server.MapPath("/Temp");
            string outFilePath = Path.Combine(tempPath, Path.GetFileName(filePath));
            // An existing copy counts as complete, so the database is not opened again.
            if (File.Exists(outFilePath))
                return;

            FileStream fs = File.Open(outFilePath, FileMode.Create);
            BinaryWriter outFile = new BinaryWriter(fs);

            Microsoft.Office.Interop.Access.Dao.DBEngine dbEngine = new Microsoft.Office.Interop.Access.Dao.DBEngine();

            string filePathDb = Server.MapPath("/App_Data/IXDEZO_Content.accdb");      

            Microsoft.Office.Interop.Access.Dao.Database movieDb = dbEngine.OpenDatabase(filePathDb, false, false, "MS Access; PWD=YOUR_PASSWORD");
            bool saved = false;

           try
           { 

            string strSql = "SELECT ID, MediaFileName, MediaFileData FROM MediaFiles WHERE MediaFileName = '" + filePath.Replace("'", "''") + "'";

            Microsoft.Office.Interop.Access.Dao.Recordset MediaRS = movieDb.OpenRecordset(strSql, Microsoft.Office.Interop.Access.Dao.RecordsetTypeEnum.dbOpenDynaset);
            // Returning here still runs the finally block, which closes the database and deletes
            // the empty output file.
            if (MediaRS.EOF)
                return;

            // Create a Field object for the Field named FileData
            Microsoft.Office.Interop.Access.Dao.Recordset2 segRS = (Microsoft.Office.Interop.Access.Dao.Recordset2)MediaRS.Fields["MediaFileData"].Value;

            Microsoft.Office.Interop.Access.Dao.Field2 fldSegContent = (Microsoft.Office.Interop.Access.Dao.Field2)segRS.Fields["FileData"];

            int ChunkSize = 4096 * 1024;

            Byte[] Chunk = new Byte[ChunkSize];

            int FieldSize = fldSegContent.FieldSize;
            // Reading starts at offset 20; a field of at most ChunkSize + 20 bytes is read in one
            // GetChunk of FieldSize - 20 bytes.
            if ((FieldSize - 20) <= ChunkSize)
                ChunkSize = FieldSize - 20;

            //Write the contents of the Media file to the destination file
            int index = 20;
            while (index < FieldSize)
            {
                // Full chunks are read until one would pass FieldSize. The else branch then reads
                // exactly the rest, so index ends equal to FieldSize. For example, 10,000,020
                // bytes are read as 4,194,304 + 4,194,304 + 1,611,392 starting at 20.
                if (index + ChunkSize <= FieldSize)
                {
                    Chunk = (byte[])fldSegContent.GetChunk(index, ChunkSize);
                    index = index + ChunkSize;
                    outFile.Write(Chunk, 0, ChunkSize);
                }
                else
                {
                    int fldSz = FieldSize - index;
                    Chunk = (byte[])fldSegContent.GetChunk(index, fldSz);
                    index = index + fldSz;
                    outFile.Write(Chunk, 0, fldSz);
                }
            }

            if (index != FieldSize)
                Console.WriteLine("Error reading Movie File");

            segRS.Close();
            MediaRS.Close();
            saved = (index == FieldSize);

           }

           catch (Exception Errors)
           {
               // The error is not rethrown, so GetMovieFromDb still returns the /Temp URL.
               Console.WriteLine(Errors.ToString());
           }

           finally
           {  movieDb.Close();
              fs.Close();

              // Nothing or only a part was copied: remove it, so that a later request copies it again
              if (!saved)
                  File.Delete(outFilePath);
           }

        }

        private string HighlightText(string inputText, string sHighlightText)
        {
            // A word of only spaces leaves the text unchanged, but a word with spaces around other
            // text is searched untrimmed.
            if (sHighlightText.Trim().Length == 0)
            {
                //No change
                return inputText;
            }
            string highlightTextLeft = "<span style=\"background-color:#FFFF00\">";
            string highlightTextRight = "</span>";
            //default position is the first search word of sHighlightText in inputText
            int lastPos = inputText.Length;
            int foundPosition = -1;

            while (true)
            {
                // The search runs backward from the end, so inserted span markup always lies after
                // the next search position and earlier offsets stay valid.
                foundPosition = inputText.LastIndexOf(sHighlightText, lastPos, StringComparison.CurrentCultureIgnoreCase);
                //no previous math was found
                if (foundPosition < 0)
                {
                    break;
                }
                // firstPart is the original text up to the found text
                string firstPart = inputText.Substring(0, foundPosition);
                // put in the left highlight element
                firstPart += highlightTextLeft;
                // take out the found word and highlight it
                firstPart += inputText.Substring(foundPosition, sHighlightText.Length);

                firstPart += highlightTextRight;
                // add reminder
                firstPart += inputText.Substring(foundPosition + sHighlightText.Length);
                inputText = firstPart;
                // The next search starts at the start of this match; a match of two or more
                // characters must end at or before that point, so it does not match the same text
                // again.
                lastPos = foundPosition;
                // start search again from last position backwards
            }
            return inputText;
        }
    }
}
