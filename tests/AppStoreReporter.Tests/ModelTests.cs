/*
 * Checks that DailyData, WeeklyData and Rate rows survive a save and a read through DbObjectModel,
 * and that a second save updates the row rather than inserting a new one. RoundTrip fills every
 * settable column with a value derived from the column's name, so no column list is needed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Lephone.Data.Definition;
using Xunit;

namespace AppStoreReporter.Tests {
    public class ModelTests {
        public ModelTests() {
            // xUnit runs this constructor before each test, so each test begins without a leftover
            // tests.db file.
            File.Delete("tests.db");
        }

        [Fact]
        public void DailyDataRowsAreSavedReadAndUpdated() {
            RoundTrip<DailyData>();
        }

        [Fact]
        public void WeeklyDataRowsAreSavedReadAndUpdated() {
            RoundTrip<WeeklyData>();
        }

        [Fact]
        public void RatesAreReadBackByNameAndValue() {
            Rate usd = Rate.New();
            usd.Name = "USD";
            usd.Value = 1f;
            usd.Save();
            Rate eur = Rate.New();
            eur.Name = "EUR";
            eur.Value = 0.71f;
            eur.Save();
            Assert.Equal(new[] { "USD:1", "EUR:0.71" }, Rate.FindAll().Select(r => r.Name + ":" + r.Value));
        }

        /// <summary>
        /// Sets every column of a new row, saves it and reads it back, then saves it changed.
        /// </summary>
        private static void RoundTrip<T>() where T : DbObjectModel<T> {
            T row = DbObjectModel<T>.New();
            Assert.Equal(0, row.Id);
            // Id is skipped because its setter is private and Save assigns it.
            PropertyInfo[] columns = typeof(T).GetProperties().Where(p => p.Name != "Id").ToArray();
            foreach (PropertyInfo p in columns)
                p.SetValue(row, Value(p), null);
            row.Save();
            T read = DbObjectModel<T>.FindAll().Single();
            Assert.Equal(row.Id, read.Id);
            foreach (PropertyInfo p in columns)
                Assert.Equal(Value(p), p.GetValue(read, null));

            // The row kept its Id from the first save, so this Save runs the UPDATE, and Single
            // shows no second row was added.
            typeof(T).GetProperty("Units").SetValue(row, 7, null);
            row.Save();
            Assert.Equal(7, typeof(T).GetProperty("Units").GetValue(DbObjectModel<T>.FindAll().Single(), null));
        }

        private static object Value(PropertyInfo p) {
            if (p.PropertyType == typeof(int))
                return p.Name.Length;
            if (p.PropertyType == typeof(long))
                return 284417350L * 10;
            if (p.PropertyType == typeof(float))
                return 1.99f + p.Name.Length;
            // The day is the name's length, so an int column named Units would get 5, and a
            // DateTime name over 31 characters would give no valid date.
            if (p.PropertyType == typeof(DateTime))
                return new DateTime(2009, 5, p.Name.Length, 0, 0, 0);
            return p.Name + " é";
        }
    }
}
