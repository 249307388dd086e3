/*
 * Writes a converted list into a new Access database file. Init deletes any existing file, creates
 * an empty database through the ADOX catalog COM object and opens an OLE DB connection to it.
 * WriteHeader then creates one table in which every column is MEMO, and each WriteRecord inserts
 * one row. The calls must come in the order Init, WriteHeader, WriteRecord, because each one uses
 * a field the one before it set. Dispose closes the connection.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ELVAZO.NetworkClient.FileMaker
{
    /// <summary>
    /// A new Microsoft Access database with one table, through OLE DB (the ACE provider, Windows only).
    /// </summary>
    public class TargetFileAccdb : ITargetFile
    {
        private const string C_PROVIDER = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=";

        private OleDbConnection connection;
        private string table;
        private string[] columns;

        public void Init(string file, string programName, string listenvariante)
        {
            // GetTypeFromProgID returns null when the ProgID is not registered, so a missing
            // provider is reported before any file is deleted.
            Type catalogType = Type.GetTypeFromProgID("ADOX.Catalog");

            if (catalogType == null)
            {
                throw new NotSupportedException("Eine Access Datenbank kann nicht erstellt werden: der Microsoft Access Database Engine (ACE OLE DB) Provider ist nicht installiert.");
            }

            if (File.Exists(file))
            {
                File.Delete(file);
            }

            object catalog = Activator.CreateInstance(catalogType);
            // The catalog is reached only through reflection, so Create is invoked by name with
            // the connection string as its single argument.
            catalogType.InvokeMember("Create", BindingFlags.InvokeMethod, null, catalog, new object[] { C_PROVIDER + file });

            this.table = "[" + programName.Trim() + "]";
            this.connection = new OleDbConnection(C_PROVIDER + file);
            this.connection.Open();
        }

        public void WriteHeader(string[] titles, int[] lengths)
        {
            this.columns = titles.Select(x => "[" + x.Replace("]", string.Empty) + "]").ToArray();

            using (OleDbCommand command = this.connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE " + this.table + " (" + string.Join(", ", this.columns.Select(x => x + " MEMO")) + ")";
                command.ExecuteNonQuery();
            }
        }

        public void WriteRecord(string[] values)
        {
            using (OleDbCommand command = this.connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO " + this.table + " (" + string.Join(", ", this.columns) + ") VALUES (" + string.Join(", ", this.columns.Select(x => "?")) + ")";

                for (int i = 0; i < this.columns.Length; i++)
                {
                    // OLE DB matches the ? placeholders by position, not by name, so the p names
                    // only label the parameters. Values beyond the column count are dropped,
                    // missing ones become empty strings, and each value is trimmed of the padding
                    // that fixed-width fields carry.
                    command.Parameters.AddWithValue("p" + i, i < values.Length ? values[i].Trim() : string.Empty);
                }

                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            if (this.connection != null)
            {
                this.connection.Dispose();
            }
        }
    }
}
