/*
 * Keeps logins, categories, saved pages and their category links in one SQLite file under local
 * application data. Each public method passes SQL with positional parameters $0, $1, … to Execute
 * or Table. Command opens a fresh connection for every call, after creating the folder and running
 * the CREATE IF NOT EXISTS schema, so no setup call is needed.
 */
namespace DSAddOn
{
    using Microsoft.Data.Sqlite;
    using System;
    using System.Data;
    using System.IO;

    public class SqlliteConnectivity
    {
        private static readonly string DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DSAddOn", "DSAddOn.db");

        private const string Schema =
            "CREATE TABLE IF NOT EXISTS Login (id INTEGER PRIMARY KEY, userName TEXT UNIQUE, isLoggedIn INTEGER);" +
            "CREATE TABLE IF NOT EXISTS Category (id INTEGER PRIMARY KEY, userId INTEGER, categoryId INTEGER, categoryName TEXT, uniqueId TEXT UNIQUE, parentId INTEGER, isPublic INTEGER);" +
            "CREATE TABLE IF NOT EXISTS ObjectTracker (id INTEGER PRIMARY KEY, userId INTEGER, valueId INTEGER UNIQUE, fileName TEXT, isPublic INTEGER, url TEXT, description TEXT, type TEXT, textBoxValue TEXT, title TEXT, linkURL TEXT, date TEXT);" +
            "CREATE TABLE IF NOT EXISTS CategoryMapping (objectTrackerId INTEGER, intCategoryID INTEGER, isPublic INTEGER);";

        /// <summary>
        /// Clears every flag, adds the name only if it is new (UNIQUE plus OR IGNORE) and flags
        /// that row, so at most one login is flagged; logging in "anna", "bob", then "anna" flags
        /// ids 1, 2, 1.
        /// </summary>
        public void saveLoginData(int userId, string userName)
        {
            Execute("UPDATE Login SET isLoggedIn = 0; INSERT OR IGNORE INTO Login (userName) VALUES ($0); UPDATE Login SET isLoggedIn = 1 WHERE userName = $0;", userName);
        }

        public int getLoginValue()
        {
            // Returns the flagged row's id, or 0 through IFNULL when no row is flagged;
            // ExecuteScalar gives a long, hence the Convert.
            return Convert.ToInt32(Execute("SELECT IFNULL(MAX(id), 0) FROM Login WHERE isLoggedIn = 1;"));
        }

        public void updateLoginData(int userId)
        {
            Execute("UPDATE Login SET isLoggedIn = 0 WHERE id = $0;", userId);
        }

        public void SaveCategories(int userId, int categoryId, string categoryName, string uniqueId, int parentId, int isPublic)
        {
            // A uniqueId already stored is ignored and keeps its first name: u1 saved as Travel
            // and then as Trains stays Travel.
            Execute("INSERT OR IGNORE INTO Category (userId, categoryId, categoryName, uniqueId, parentId, isPublic) VALUES ($0, $1, $2, $3, $4, $5);", userId, categoryId, categoryName, uniqueId, parentId, isPublic);
        }

        public DataTable SearchCategory(string text, int userId, int isPublic)
        {
            // instr is a case-sensitive substring test, so "rav" finds Travel but "RAV" does not.
            return Table("SELECT categoryId, categoryName FROM Category WHERE userId = $0 AND isPublic = $1 AND instr(categoryName, $2) > 0;", userId, isPublic, text);
        }

        public int saveObjectTracker(int userId, int valueId, string fileName, int isPublic, string url, string description, string type, string textBoxValue, string title, string linkURL, string date)
        {
            // The subselect supplies the existing id for this valueId, so REPLACE rewrites the row
            // under the same id and CategoryMapping links keep pointing at it. A new valueId gets
            // null and a fresh id, and the trailing SELECT returns the id.
            return Convert.ToInt32(Execute("INSERT OR REPLACE INTO ObjectTracker (id, userId, valueId, fileName, isPublic, url, description, type, textBoxValue, title, linkURL, date) " +
                "VALUES ((SELECT id FROM ObjectTracker WHERE valueId = $1), $0, $1, $2, $3, $4, $5, $6, $7, $8, $9, $10); SELECT id FROM ObjectTracker WHERE valueId = $1;",
                userId, valueId, fileName, isPublic, url, description, type, textBoxValue, title, linkURL, date));
        }

        /// <summary>
        /// CategoryMapping has no key, so saving the same link twice stores two rows unless this
        /// runs first.
        /// </summary>
        public void DeleteCategoryMappingTable(int objectTrackerId, int isPublic)
        {
            Execute("DELETE FROM CategoryMapping WHERE objectTrackerId = $0 AND isPublic = $1;", objectTrackerId, isPublic);
        }

        public void SaveCategoryMappingTable(int objectTrackerId, int categoryId, int isPublic)
        {
            Execute("INSERT INTO CategoryMapping (objectTrackerId, intCategoryID, isPublic) VALUES ($0, $1, $2);", objectTrackerId, categoryId, isPublic);
        }

        public int SearchObjectTrackerByUrl(int userId, string url)
        {
            return Convert.ToInt32(Execute("SELECT COUNT(*) FROM ObjectTracker WHERE userId = $0 AND url = $1;", userId, url));
        }

        public DataTable GetObjectTracker(int valueId)
        {
            return Table("SELECT * FROM ObjectTracker WHERE valueId = $0;", valueId);
        }

        public DataTable GetCategoryObjectTracker(int objectTrackerId)
        {
            return Table("SELECT intCategoryID FROM CategoryMapping WHERE objectTrackerId = $0;", objectTrackerId);
        }

        /// <summary>
        /// The caller owns the returned command and its open connection; Execute and Table dispose
        /// both.
        /// </summary>
        private static SqliteCommand Command(string sql, object[] values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            SqliteConnection connection = new SqliteConnection("Data Source=" + DatabasePath);
            connection.Open();
            new SqliteCommand(Schema, connection).ExecuteNonQuery();
            SqliteCommand command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                // Value i binds to $i, so the values must come in placeholder order.
                command.Parameters.AddWithValue("$" + i, values[i]);
            }
            return command;
        }

        /// <summary>
        /// Returns the first value any statement yields, or null when none yields a row.
        /// </summary>
        private static object Execute(string sql, params object[] values)
        {
            using (SqliteCommand command = Command(sql, values))
            using (command.Connection)
            {
                return command.ExecuteScalar();
            }
        }

        private static DataTable Table(string sql, params object[] values)
        {
            using (SqliteCommand command = Command(sql, values))
            using (command.Connection)
            {
                DataTable table = new DataTable();
                table.Load(command.ExecuteReader());
                return table;
            }
        }
    }
}
