/*
 * Lists the demo items of one content type and plays one of them in a video element. The content
 * type comes from the query string, else from session state, else "Watch Me". It selects the
 * matching rows for SqlDataSource1 and ThumbnailList and plays the first row when the page loads.
 * Movies are stored as Access attachments; before playing, one is copied once into /Temp through
 * DAO, and the player's src points to that copy. Each load deletes /Temp files that are neither
 * .txt nor .mp4/.mov, so cached movie copies survive between requests.
 */
using Microsoft.Office.Interop.Access.Dao;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO; 

namespace DaldeMex
{
    public partial class DemoMovies : System.Web.UI.Page
    {
        private string sPreviousRowGroup = string.Empty;
        /// <summary>
        /// Set by GetAndPersist in Page_Load and read by PopulateContentList, so it must be filled
        /// before the list is bound.
        /// </summary>
        private string contentType = string.Empty; // The query string param

        protected void Page_Load(object sender, EventArgs e)
        {
            // Clear non-movie files from temporary directory
            string path = Server.MapPath("/Temp");
            DirectoryInfo di = new DirectoryInfo(path);

            foreach (FileInfo file in di.GetFiles())
            {
                // The .txt test is case-sensitive while IsAnMovieFile lowercases the extension, so
                // "a.MOV" is kept but "a.TXT" is deleted.
                if (!file.Name.EndsWith(".txt") && !IsAnMovieFile(file.Name))
                {
                    file.Delete();
                }
            }

            // Must run before PopulateContentList, which builds its WHERE clause from contentType.
            GetAndPersist("ContentType", out contentType, "Watch Me");

            // Always populate content list
            PopulateContentList();
            
            // Runs the command set by PopulateContentList; because of ORDER BY SeqNumber, row 0
            // has the lowest SeqNumber. On a postback, ThumbNail_Click runs after Page_Load, so
            // its PlayMovie call overrides this default.
            DataView view = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);

            if (view.Table.Rows.Count > 0)
            {
                string mediaFileName = view.Table.Rows[0]["MediaFileName"].ToString();
                string LongDesc = view.Table.Rows[0]["LongDescription"].ToString();
                   
                // Set the PlayMoviePlaceholder link
                PlayMovie(mediaFileName, LongDesc);
            }

        }

        private void PopulateContentList()
        {
            try
            {
                // Create sql string and databind
                string SqlString = GetSqlString(contentType);
                SqlDataSource1.SelectCommand = SqlString;

                // Databind both controls
                SqlDataSource1.DataBind();
                ThumbnailList.DataBind();
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected string GetSqlString(string contentType)
        {
            string sqlString = "";
            string sqlCommon = "SELECT ID, ShortDescription, LongDescription, ContentType, SeqNumber, MediaFileName, MediaFileData";
            string sqlTableName = " FROM DemoMoviesWithMultiMedia ";
            // Single quotes are doubled so the value stays one SQL literal, e.g. it's becomes
            // 'it''s'.
            string sqlWhere = " WHERE (ContentType = '" + contentType.Replace("'", "''") + "')";
            string sqlOrderBy = " ORDER BY SeqNumber";
            sqlString = sqlCommon + sqlTableName + sqlWhere + sqlOrderBy;
            return sqlString;
        }

        private void SetAndPersist(string RequstQueryField, string Value)
        {
            Session[RequstQueryField] = Value;
        }

        private string GetPersisted(string RequstQueryField)
        {
            object PersistedObject = Session[RequstQueryField];
            if (PersistedObject != null)
            {
                return PersistedObject.ToString();
            }
            return "";
        }

        /// <summary>
        /// Precedence is query string, then session, then DefaultValue. The winner is written back
        /// to session, so later requests without the parameter keep the last value. An empty query
        /// value is not null and is kept as "".
        /// </summary>
        private void GetAndPersist(string RequstQueryField, out string PersistedString, string DefaultValue)
        {
            PersistedString = this.Context.Request.QueryString[RequstQueryField];

            if (PersistedString == null)
            {
                // That is, only the QueryString was not there
                PersistedString = (string)Session[RequstQueryField];
                if (PersistedString == null)
                {
                    PersistedString = DefaultValue;
                }
            }

            Session[RequstQueryField] = PersistedString;
        }

        protected void SaveMovieToFile(string filePath)
        {
            string destPath = Server.MapPath("/Temp");
            // Only the file name part is kept, so every copy lands directly in /Temp. An existing
            // copy is treated as complete and reused.
            string destName = Path.Combine(destPath, Path.GetFileName(filePath));

            //Check if file already exists
            if (System.IO.File.Exists(destName))
            {
                // File already exists, no copy needed
                return;
            }

            // Create a new Stream
            FileStream movieOutputStream = File.Open(destName, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(movieOutputStream);

            // Point to read database
            DBEngine engine = new DBEngine();
            string dbSource = Server.MapPath("/App_Data/IXDEZO_Content.accdb");
            Database ixdezoContent = engine.OpenDatabase(dbSource, false, false, "MS Access; PWD=<database-password>");
            bool saved = false;

            try
            {
                // SQL = return the memo fields of a movie match in our database
                string SQL = "SELECT ID, MediaFileName, MediaFileData" +
                             " FROM MediaFiles" +
                             " WHERE MediaFileName = '" + filePath.Replace("'", "''") + "'";

                // Open the onboard Access Database
                Recordset records = ixdezoContent.OpenRecordset(SQL, RecordsetTypeEnum.dbOpenDynaset);

                // On a missing row the finally block still runs; saved is false, so the empty file
                // just created is deleted.
                if (records.EOF == true)
                {
                    // Do nothing - this file is missing - but that's OK
                    return;
                }

                // Movie file has been found, get the fields containing the Memo's
                Recordset2 subRecordset = (Recordset2)records.Fields["MediaFileData"].Value;

                // Get the attachment data field
                Field2 fileDataField = (Field2)subRecordset.Fields["FileData"];

                ////
                // Get the memo bytes and write them in chucks no larger than 4MB
                ////
                int blockSizeRead = 4194304;

                // Data offset (skip 20 bytes of header data)
                int dataOffset = 20;
                // Example: with FieldSize 5,000,020, the first pass reads 4,194,304 bytes at
                // offset 20 and moves the offset to 4,194,324. The else branch then reads the
                // remaining 805,696 bytes. With FieldSize 1,000,020, blockSizeRead shrinks to
                // 1,000,000, and one read covers the file.
                byte[] bufferContent = new byte[blockSizeRead];
                int fileSize = fileDataField.FieldSize;

                if ((fileSize - dataOffset) < blockSizeRead)
                {
                    blockSizeRead = fileSize - dataOffset;
                }

                // Read in movie file in chunks
                while (dataOffset < fileSize)
                {
                    // The else branch handles the last, shorter chunk so GetChunk never reads past
                    // FieldSize.
                    if (dataOffset + blockSizeRead <= fileSize)
                    {
                        bufferContent = fileDataField.GetChunk(dataOffset, blockSizeRead);
                        dataOffset += blockSizeRead;
                        writer.Write(bufferContent, 0, blockSizeRead);
                    }
                    else
                    {

                        Int32 leftToRead = fileSize - dataOffset;
                        bufferContent = fileDataField.GetChunk(dataOffset, leftToRead);
                        dataOffset += leftToRead;
                        writer.Write(bufferContent, 0, leftToRead);
                    }
                }

                if (dataOffset != fileSize)
                {
                    Console.WriteLine("Error reading Movie File");
                }

                subRecordset.Close();
                records.Close();
                // A copy counts as saved only when the offset lands exactly on FieldSize. An
                // exception skips this line, so saved stays false.
                saved = (dataOffset == fileSize);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                // Runs on every exit path, including the early return, so the database and output
                // stream are always closed before any delete.
                ixdezoContent.Close();
                movieOutputStream.Close();

                // Nothing or only a part was copied: remove it, so that a later request copies it again
                if (!saved)
                {
                    File.Delete(destName);
                }
            }
        }

        protected string GetMovieFromDb(object data)
        {
            // Returns "" for DBNull or a non-movie name; otherwise it returns a site-relative URL
            // such as "/Temp/clip.mp4" after ensuring the copy exists.
            if (data is DBNull || !IsAnMovieFile(data))
            {
                return ("");
            }
            else
            {
                string filePath = (String)data;

                // Copy from Database to temp dir
                SaveMovieToFile(filePath);

                // Return temp file name so movie can be played
                string fileName = "/Temp/" + Path.GetFileName(filePath);

                return fileName;
            }


        }

        protected bool IsAnMovieFile(object data)
        {
            if (data is DBNull)
            {
                return false;
            }
            else
            {
                string filePath = (String)data;
                // ToLower makes ".MP4" match. A name with no extension yields "", which returns
                // false. A non-string, non-DBNull value makes the cast throw.
                string extension = Path.GetExtension(filePath).ToLower();

                if ((extension == ".mp4") || (extension == ".mov"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        protected void ThumbNail_Click(object sender, ImageClickEventArgs e)
        {
            ImageButton thumbnailButton = (ImageButton)sender;
            string ButtonContents = thumbnailButton.CommandArgument;
            // CommandArgument is read as "file&description". A description containing '&' keeps
            // only the text before its first '&'. An argument with no '&' makes ButtonFields[1]
            // throw.
            string[] ButtonFields = ButtonContents.Split('&');
            string FileName = ButtonFields[0];
            string LongDescription = ButtonFields[1];
            
            PlayMovie(FileName, LongDescription);
        }

        /// <summary>
        /// Both Page_Load and ThumbNail_Click reach the player through this method. The placeholder
        /// is looked up by ID, and the player is looked up inside it.
        /// </summary>
        protected void PlayMovie(String fileName, String LongDescription)
        {

            // Lookup the place holder
            PlaceHolder thePlaceHolder = (PlaceHolder)FindControl("PlaceHolderVideo");
            // Get the video control out of placeholder
            HtmlControl theVideoPlayer = (HtmlControl)thePlaceHolder.FindControl("VideoPlayer");

            // A non-movie name leaves the player's src and the placeholder's visibility unchanged,
            // but the description is still shown.
            if (IsAnMovieFile(fileName))
            {
                // Get clip from database
                string playName = GetMovieFromDb(fileName);

                theVideoPlayer.Attributes["src"] = playName;

                // Show the place holder
                thePlaceHolder.Visible = true;
            }

            LongDesc.Text = LongDescription;
        }
    }
}
