/*
 * Runs a playlist page. On each load it clears the /Temp folder of everything except .txt and
 * movie files, then reads the content type and muted choice from the query string or session. It
 * binds the matching DemoMoviesWithMultiMedia rows to ThumbnailList and plays the first row's
 * movie. Both the first play and thumbnail clicks go through PlayMovie and then GetMovieFromDb,
 * which uses DAO to copy the movie bytes out of the Access database into /Temp once and returns a
 * /Temp URL for the player's src. Copied movies stay in /Temp across requests because the cleanup
 * skips .mp4 and .mov files, so later plays reuse them by name.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using System.Data;
using System.Data.OleDb;

namespace DaldeMex
{
    public partial class PreLoadMovieMuted : System.Web.UI.Page
    {
        string sPreviousRowGroup = string.Empty;
        /// <summary>
        /// Topic used to filter the list. Page_Load sets it before PopulateContentList reads it,
        /// and it defaults to "Watch Me Mill" when neither the query string nor the session holds a
        /// value.
        /// </summary>
        string contentType = string.Empty;
        string muted = "false";

        protected void Page_Load(object sender, EventArgs e)
        {
            string tempPath = Server.MapPath("/Temp");

            DirectoryInfo di = new DirectoryInfo(tempPath);
            foreach (FileInfo fi in di.GetFiles())
            {
                // The .txt test is case-sensitive, but IsAnMovieFile lowercases the extension, so
                // "A.MP4" is kept while "b.TXT" is deleted.
                if (!fi.Name.EndsWith(".txt") && !IsAnMovieFile(fi.Name))
                {
                    fi.Delete();
                }
            }

             // Must run before PopulateContentList, which builds its query from contentType.
             GetAndPersist("ContentType", out contentType, "Watch Me Mill");
             GetAndPersist("Muted"      , out muted      , "false");
            
            PopulateContentList();


            // Play the intial video on the Play List

            DataView dvContents = (DataView)SqlDataSource1.Select(new DataSourceSelectArguments());
            // The data source is selected again after binding, and only its first row is played;
            // with no matching rows no movie is started.
            if (dvContents.Table.Rows.Count > 0)
            {
                string MediaFileName = dvContents.Table.Rows[0]["MediaFileName"].ToString();
                string LongDescription = dvContents.Table.Rows[0]["LongDescription"].ToString();

                PlayMovie(MediaFileName, LongDescription);
            }

        }

        private void PopulateContentList()
        {
            try
            {
                string selectedString = GetSqlString(contentType); // get sql string based on the selected topic
                SqlDataSource1.SelectCommand = selectedString;
                SqlDataSource1.DataBind();

                // Binds after the SelectCommand is replaced, so the thumbnails show the rows for
                // the current topic.
                ThumbnailList.DataBind();

            }
            catch (Exception)
            {
                throw;
            }
        }

        protected string GetSqlString(string contentType)
        {
            string retVal;

            string fields    = "SELECT ID, ShortDescription, LongDescription, ContentType, SeqNumber, MediaFileName, MediaFileData";
            string tableName = " FROM DemoMoviesWithMultiMedia ";
            // Single quotes are doubled and null becomes empty, so "Kid's" yields WHERE
            // (ContentType = 'Kid''s') and null yields WHERE (ContentType = '').
            string filter    = " WHERE (ContentType = '" + (contentType ?? string.Empty).Replace("'", "''") + "')";
            string orderBy   = " ORDER BY SeqNumber";

            retVal = fields + tableName + filter + orderBy;

            return retVal;
        }

        private void SetAndPersist(String RequstQueryField, String Value)
        {
            Session[RequstQueryField]  = Value;
        }

        private string GetPersisted(String RequstQueryField)
        {
            // Returns "" when the key is absent, rather than null.
            Object persistedValue = Session[RequstQueryField];
            if (persistedValue != null)
            {
                return persistedValue.ToString();
            }
            else
            {
                return "";
            }
        }



        /// <summary>
        /// The query string wins over the session, and the session wins over DefaultValue; the
        /// chosen value is written back. With ?ContentType=X, X is stored, and a later request
        /// without the parameter gets X from the session.
        /// </summary>
        private void GetAndPersist(String RequstQueryField, out String PersistedString, String DefaultValue)
        {
            PersistedString = Context.Request.QueryString[RequstQueryField];
            if (PersistedString == null)
            {
                //check session
                PersistedString = (string)Session[RequstQueryField];
                if (PersistedString == null)
                    PersistedString = DefaultValue;
            }
            //add to session or overwrite their is a new queryValue
            Session[RequstQueryField] = PersistedString;
        }

        protected void SaveMovieToFile(string filePath)
        {
            string tempPath = Server.MapPath("/Temp");
            string outFilePath = Path.Combine(tempPath, Path.GetFileName(filePath));

            // An existing copy counts as complete, so the database is not opened again for that
            // name.
            if (File.Exists(outFilePath))
            {
                return;
            }

            // Created before the query runs; the finally block closes it and deletes it unless
            // every byte was written.
            FileStream fileStream = File.Open(outFilePath, FileMode.Create);
            BinaryWriter outFile = new BinaryWriter(fileStream);

            Microsoft.Office.Interop.Access.Dao.DBEngine dbEngine = new Microsoft.Office.Interop.Access.Dao.DBEngine();

            string filePathDb = Server.MapPath("/App_Data/IXDEZO_Content.accdb");

            Microsoft.Office.Interop.Access.Dao.Database movieDb = dbEngine.OpenDatabase(filePathDb, false, false, "MS Access; PWD=YOUR_PASSWORD");
            bool saved = false;

                try
                {
                    // The full filePath is matched in the table, while the output file uses only
                    // its name part.
                    string strSql = "SELECT ID, MediaFileName, MediaFileData FROM MediaFiles WHERE MediaFileName = '" + filePath.Replace("'", "''") + "'";

                    Microsoft.Office.Interop.Access.Dao.Recordset MediaRS = movieDb.OpenRecordset(strSql, Microsoft.Office.Interop.Access.Dao.RecordsetTypeEnum.dbOpenDynaset);
                    // Returning here still runs the finally block, which closes the database and
                    // removes the empty output file.
                    if (MediaRS.EOF)
                        return;

                    // Create a Field object for the Field named FileData
                    Microsoft.Office.Interop.Access.Dao.Recordset2 segRS = (Microsoft.Office.Interop.Access.Dao.Recordset2)MediaRS.Fields["MediaFileData"].Value;

                    // The MediaFileData value is read as a nested Recordset2, and its FileData
                    // field holds the stored bytes.
                    Microsoft.Office.Interop.Access.Dao.Field2 fldSegContent = (Microsoft.Office.Interop.Access.Dao.Field2)segRS.Fields["FileData"];

                    // 4096 * 1024 = 4,194,304 bytes per read.
                    int ChunkSize = 4096 * 1024;

                    Byte[] Chunk = new Byte[ChunkSize];

                    int FieldSize = fldSegContent.FieldSize;
                    // Reading starts at offset 20, so a field of at most ChunkSize + 20 bytes is
                    // read in one call: FieldSize 1,000,020 gives ChunkSize 1,000,000 and one
                    // GetChunk(20, 1000000).
                    if ((FieldSize - 20) <= ChunkSize)
                        ChunkSize = FieldSize - 20;

                    //Write the contents of the Media file to the destination file
                    int index = 20;
                    while (index < FieldSize)
                    {
                        // For FieldSize 10,000,020, reads at 20 and 4,194,324 take full chunks. At
                        // index 8,388,628 a full chunk would pass FieldSize, so the else branch
                        // reads the last 1,611,392 bytes and index lands on FieldSize.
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
                    // The error is written to the console and not rethrown, so GetMovieFromDb
                    // still returns the /Temp URL.
                    Console.WriteLine(Errors.ToString());
                }

                finally
                {
                    // The stream is closed before File.Delete, so the file is no longer held open
                    // when it is removed.
                    movieDb.Close();
                    fileStream.Close();

                    // Nothing or only a part was copied: remove it, so that a later request copies it again
                    if (!saved)
                        File.Delete(outFilePath);
                }

        }

        protected string GetMovieFromDb(object data)
        {
            // Returns "" for DBNull or non-movie names, so no copy is attempted for them.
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


        protected bool IsAnMovieFile(object data)
        {
            if (data is DBNull)
                return false;
            else
            {
                string MediaFileName = (string)data;
                // A name without an extension gives "" here, so the result is false.
                string ext = Path.GetExtension(MediaFileName).ToLower();
                if ((ext == ".mp4") || (ext == ".mov"))
                    return true;
                else
                    return false;
            }
        }

        // Play the movie thumbnail if ImageButton is clicked
        protected void ThumbNail_Click(object sender, ImageClickEventArgs e)
        {
            // The argument holds file name and description separated by '&': "a.mp4&Intro" plays
            // a.mp4 and shows "Intro".
            string[] commandArgs = ((ImageButton)sender).CommandArgument.Split(new char[] { '&' });

            string theFile = commandArgs[0];
            string LongDescription = commandArgs[1];

            PlayMovie(theFile, LongDescription);


        }

        // Play Movie
        protected void PlayMovie(string fileName, string LongDescription)
        {
            // The controls are looked up by id at call time; the player sits inside
            // PlaceHolderVideo.
            PlaceHolder thePlaceHolder = (PlaceHolder)this.FindControl("PlaceHolderVideo");
            HtmlControl theVideoPlayer = (HtmlControl)thePlaceHolder.FindControl("VideoPlayer");

            // For non-movie names the player and placeholder are left as they were, and only the
            // description changes.
            if (IsAnMovieFile(fileName))
            {
                string movieUrl = GetMovieFromDb(fileName);
                theVideoPlayer.Attributes["src"] = movieUrl;
                theVideoPlayer.DataBind();
                thePlaceHolder.Visible = true;
            }

            // Change the long description
            LongDesc.Text = LongDescription;

        }

        protected String GetMuted()
        {
            bool mutedTest = true;

            // With mutedTest true, the result is the attribute text muted="Muted" for the video
            // markup.
            string mutedData = mutedTest ? "muted=\"Muted\"" : "";

            return mutedData;
        }

        protected String GetMuted2()
        {
            // Makes the same choice as GetMuted, but yields the bare word "Muted".
            bool mutedTest = true;

            string mutedData = mutedTest ? "Muted" : "";

            return mutedData;
        }

    }
}
