// Stand-in for the Lephone.Data data layer: it opens the SQLite database that the running
// program's config file names.
using System.Configuration;
using Mono.Data.Sqlite;

namespace Lephone.Data {
    /// <summary>
    /// Opens the database named by the connection string "Lephone.Data" in App.config. The file is
    /// opened itself, since under Mono System.Web's HttpUtility points ConfigurationManager's own
    /// sections at the web configuration.
    /// </summary>
    public static class DbEntry {
        public static SqliteConnection Open() {
            SqliteConnection conn = new SqliteConnection(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None)
                .ConnectionStrings.ConnectionStrings["Lephone.Data"].ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
