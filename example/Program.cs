using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Lephone.Data.Definition;

namespace AppStoreReporter.Example {
    /// <summary>
    /// Downloads one gzipped sales report, stores its rows and prints the units sold per Title.
    /// </summary>
    public class Program {
        public static void Main(string[] args) {
            if (args.Length < 2 || (args[1] != "daily" && args[1] != "weekly")) {
                Console.WriteLine("usage: mono Example.exe REPORT_URL daily|weekly");
                return;
            }
            // GetFileContent joins the folder and the file name as they are.
            string work = "work" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(work);
            string zip = HttpHelper.GetFileContent(args[0], null, Encoding.UTF8, UrlMethod.GET, null, work, null, new CookieContainer());
            string report = Path.ChangeExtension(zip, null);
            HttpHelper.Decompress(zip, report);
            if (args[1] == "daily")
                Store<DailyData>(report);
            else
                Store<WeeklyData>(report);
        }

        /// <summary>
        /// Saves each line after the header as a row, setting each property by its column's name.
        /// </summary>
        private static void Store<T>(string report) where T : DbObjectModel<T> {
            string[] lines = File.ReadAllLines(report);
            string[] columns = lines[0].Split('\t');
            foreach (string line in lines.Skip(1)) {
                T row = DbObjectModel<T>.New();
                string[] values = line.Split('\t');
                for (int i = 0; i < columns.Length; i++) {
                    PropertyInfo p = typeof(T).GetProperty(columns[i]);
                    p.SetValue(row, Convert.ChangeType(values[i], p.PropertyType, CultureInfo.InvariantCulture), null);
                }
                row.Save();
            }
            Console.WriteLine("Stored {0} rows.", lines.Length - 1);
            foreach (var title in DbObjectModel<T>.FindAll().GroupBy(r => typeof(T).GetProperty("Title").GetValue(r, null)))
                Console.WriteLine("{0}\t{1} units", title.Key, title.Sum(r => (int)typeof(T).GetProperty("Units").GetValue(r, null)));
        }
    }
}
