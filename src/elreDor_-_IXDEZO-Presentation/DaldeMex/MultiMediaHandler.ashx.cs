using System;
using System.Web;
using System.IO;
using Microsoft.Office.Interop.Access.Dao;

namespace DaldeMex
{
    public class MultiMediaHandler : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // Get the query string param
            bool IsThumbnail = Convert.ToBoolean(context.Request.QueryString["IsThumbnail"]);
            string fileName = context.Request.QueryString["MediaFileName"];

            // if we have no file, use the "Missing File" image
            if (fileName == null || fileName.Length == 0)
            {
                context.Response.ContentType = "image/png";
                context.Response.WriteFile("~/Images/MissingFile.png");
                return;
            }

            // Is this a non-movie like IXDEZO_XX.mpg the DXF?
            string extension = Path.GetExtension(fileName);

            // Only .jpg, .png and .mp4 are read from the database. Any other extension gets the
            // missing-file image.
            if ((fileName == "") || ((extension.ToLower() != ".jpg")
                                   && (extension.ToLower() != ".png")
                                   && (extension.ToLower() != ".mp4")))
            {
                // For now send MissingFile.PNG image because the jpg's are not valid
                context.Response.ContentType = "image/png";
                context.Response.WriteFile("~/Images/MissingFile.png");
                return;
            }

            // Open the content database
            DBEngine dbEngine = new DBEngine();
            string dbSource = context.Server.MapPath("/App_Data/IXDEZO_Content.accdb");
            Database ixdezoContent = dbEngine.OpenDatabase(dbSource, false, false, "MS Access; PWD=<database-password>");
 
            try
            {
                // SQL
                string SQL = "SELECT ID, MediaFileName, MediaFileData" +
                             " FROM MediaFiles" +
                             " WHERE MediaFileName = '" + fileName.Replace("'", "''") + "'";

                // Open the onboard Access Database
                Recordset records = ixdezoContent.OpenRecordset(SQL, RecordsetTypeEnum.dbOpenDynaset);

                // This return still runs finally, which closes the database.
                if (records.EOF == true)
                {
                    // Send the "Missing File" image if not found
                    context.Response.ContentType = "image/png";
                    context.Response.WriteFile("~/Images/MissingFile.png");
                    return;
                }

                // We have a file, get the fields
                Recordset2 subRecordset = (Recordset2)records.Fields["MediaFileData"].Value;


                subRecordset.MoveFirst();

                if (IsThumbnail == true)
                {
                    // With IsThumbnail, the second attachment row is read instead of the first.
                    subRecordset.MoveNext();
                }

                // Get the attachment data field
                Field2 fileDataField = (Field2)subRecordset.Fields["FileData"];

                ////
                // Get the memo bytes and write them in chunks no larger than 32K
                ////
                int blockSizeRead = 32768;  // 32K

                // Reads fixed 32K chunks from offset 20 until the offset reaches FieldSize. For a
                // 70,000-byte field, reads start at 20, 32,788 and 65,556.
                int dataOffset = 20; // Offset - memos are stored up to 20 bytes in the database
                byte[] bufferContent = new byte[blockSizeRead];
                long fileSize = fileDataField.FieldSize;

                // Read in movie file in chunks
                while (dataOffset < fileSize)
                {
                    bufferContent = fileDataField.GetChunk(dataOffset, blockSizeRead);
                    dataOffset += blockSizeRead;

                    // Write the packets out
                    context.Response.ContentType = "image/jpg";
                    context.Response.BinaryWrite(bufferContent);
                }


                subRecordset.Close();
                records.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                ixdezoContent.Close();
            }

        }

        public bool IsReusable
        {
            get
            {
                // False means a new handler instance serves each request.
                return false;
            }
        }
    }

}
