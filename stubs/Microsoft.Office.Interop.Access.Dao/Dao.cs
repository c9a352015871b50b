// Stand-in for the Access database engine's DAO library (Microsoft.Office.Interop.Access.Dao),
// which is Windows-only and served by no registry. It holds only the members that DaldeMex calls
// and does their work on a SQLite file through Mono.Data.Sqlite.
// An attachment field is a column declared ATTACHMENT: its value is the AttachmentID of the row's
// files in the table Attachments (AttachmentID, FileData), kept in stored order (rowid).
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace Microsoft.Office.Interop.Access.Dao
{
    public enum RecordsetTypeEnum
    {
        dbOpenDynaset = 2
    }

    public class DBEngine
    {
        // Connect holds the Access password; a SQLite file has none, so it is not checked.
        public Database OpenDatabase(string Name, object Options, object ReadOnly, object Connect)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + Name);
            connection.Open();
            return new Database(connection);
        }
    }

    public class Database
    {
        private readonly SqliteConnection connection;

        internal Database(SqliteConnection connection)
        {
            this.connection = connection;
        }

        public Recordset OpenRecordset(string Name, object Type)
        {
            return new Recordset(new SqliteCommand(Name, connection));
        }

        public void Close()
        {
            connection.Close();
        }
    }

    public class Recordset
    {
        private readonly List<Dictionary<string, Field2>> rows = new List<Dictionary<string, Field2>>();
        private int position;

        internal Recordset(SqliteCommand command)
        {
            using (command)
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, Field2> row = new Dictionary<string, Field2>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        if (string.Equals(reader.GetDataTypeName(i), "ATTACHMENT", StringComparison.OrdinalIgnoreCase))
                        {
                            value = new Recordset2(command.Connection, value);
                        }
                        row[reader.GetName(i)] = new Field2(value);
                    }
                    rows.Add(row);
                }
            }
        }

        public bool EOF
        {
            get { return position >= rows.Count; }
        }

        public Dictionary<string, Field2> Fields
        {
            get { return rows[position]; }
        }

        public void MoveFirst()
        {
            position = 0;
        }

        public void MoveNext()
        {
            position++;
        }

        public void Close()
        {
            rows.Clear();
        }
    }

    // The files of one attachment field; each FileData starts with the 20-byte header (zeros here)
    // that Access puts before an attachment's bytes.
    public class Recordset2 : Recordset
    {
        internal Recordset2(SqliteConnection connection, object attachmentID)
            : base(AttachmentCommand(connection, attachmentID))
        {
        }

        private static SqliteCommand AttachmentCommand(SqliteConnection connection, object attachmentID)
        {
            SqliteCommand command = new SqliteCommand("SELECT CAST(zeroblob(20) || FileData AS BLOB) AS FileData" +
                                                      " FROM Attachments WHERE AttachmentID = @ID ORDER BY rowid", connection);
            command.Parameters.AddWithValue("@ID", attachmentID);
            return command;
        }
    }

    public class Field2
    {
        internal Field2(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public int FieldSize
        {
            get { return ((byte[])Value).Length; }
        }

        // At most Bytes bytes from Offset: fewer where the field ends first.
        public byte[] GetChunk(int Offset, int Bytes)
        {
            byte[] data = (byte[])Value;
            byte[] chunk = new byte[Math.Max(0, Math.Min(Bytes, data.Length - Offset))];
            Array.Copy(data, Offset, chunk, 0, chunk.Length);
            return chunk;
        }
    }
}
