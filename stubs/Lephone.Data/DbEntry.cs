// Stand-in for the Lephone.Data data layer: it opens the SQLite database that the running
// program's config file names.
using System.Configuration;
using Mono.Data.Sqlite;

namespace Lephone.Data {
    /// <summary>
    /// Opens the database named by the connection string "Lephone.Data" in App.config.
    /// </summary>
    public static class DbEntry {
        public static SqliteConnection Open() {
            SqliteConnection conn = new SqliteConnection(ConfigurationManager.ConnectionStrings["Lephone.Data"].ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
