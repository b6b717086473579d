/*
 * Opens password-protected SQLite files and checks whether a named table exists on an open
 * connection.
 */
using System.Data.SQLite;

namespace EIPBuilder
{
    class DatabaseHandling
    {
         public static SQLiteConnection ConnectDatabase(string dbPath, string password)
        {
            SQLiteConnection con = null;
            // A missing file returns null instead of creating a new database, so callers must
            // check for null.
            if (System.IO.File.Exists(dbPath))
            {
                con = new SQLiteConnection("Data Source = " + dbPath + "");
                // The password is set before Open so that it applies when the file is opened.
                con.SetPassword(password);
                con.Open();
            }
            return con;

        }

        public bool IsTableExist(SQLiteConnection connection, string name)
        {
            try
            {
                // Doubling single quotes keeps the name a literal in the DataTable filter, e.g.
                // O'Brien becomes 'O''Brien'; any error, including a null name, returns false.
                return connection.GetSchema("Tables").Select("Table_Name = '" + name.Replace("'", "''") + "'").Length != 0;
            }
            catch
            {
                return false;
            }
        }
              

    }
}
