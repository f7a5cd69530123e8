// Stand-in for the Lephone.Data data layer: makes the models' abstract members at run time and
// keeps their rows in SQLite, one table a class and one column a property.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Data.Sqlite;

namespace Lephone.Data.Definition {
    public abstract class DbObjectModel<T> where T : DbObjectModel<T> {
        private static readonly PropertyInfo[] columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        private static readonly string[] names = Array.ConvertAll(columns, p => p.Name);
        private static readonly Type implementation = Implement();

        /// <summary>
        /// The row's key: 0 until the row is first saved.
        /// </summary>
        public long Id { get; private set; }

        public static T New() {
            return (T)Activator.CreateInstance(implementation);
        }

        /// <summary>
        /// Inserts the row when it has no Id yet, and updates the row with its Id otherwise.
        /// </summary>
        public void Save() {
            using (SqliteConnection conn = Open()) {
                SqliteCommand cmd = conn.CreateCommand();
                if (Id == 0)
                    cmd.CommandText = string.Format("INSERT INTO [{0}] ([{1}]) VALUES (@{2}); SELECT last_insert_rowid()",
                        typeof(T).Name, string.Join("], [", names), string.Join(", @", names));
                else
                    cmd.CommandText = string.Format("UPDATE [{0}] SET {1} WHERE Id = @Id",
                        typeof(T).Name, string.Join(", ", Array.ConvertAll(names, n => "[" + n + "] = @" + n)));
                foreach (PropertyInfo p in columns)
                    cmd.Parameters.AddWithValue("@" + p.Name, p.GetValue(this, null));
                cmd.Parameters.AddWithValue("@Id", Id);
                object id = cmd.ExecuteScalar();
                if (Id == 0)
                    Id = (long)id;
            }
        }

        public static List<T> FindAll() {
            List<T> list = new List<T>();
            using (SqliteConnection conn = Open()) {
                SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = string.Format("SELECT * FROM [{0}]", typeof(T).Name);
                using (SqliteDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        T row = New();
                        row.Id = reader.GetInt64(0);
                        foreach (PropertyInfo p in columns)
                            if (!reader.IsDBNull(reader.GetOrdinal(p.Name)))
                                p.SetValue(row, Convert.ChangeType(reader[p.Name], p.PropertyType, CultureInfo.InvariantCulture), null);
                        list.Add(row);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Opens the database and creates the class's table when it is missing.
        /// </summary>
        private static SqliteConnection Open() {
            SqliteConnection conn = DbEntry.Open();
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = string.Format("CREATE TABLE IF NOT EXISTS [{0}] (Id INTEGER PRIMARY KEY, [{1}])",
                typeof(T).Name, string.Join("], [", names));
            cmd.ExecuteNonQuery();
            return conn;
        }

        /// <summary>
        /// Makes a class that derives from T and keeps each abstract property in a field of its own.
        /// </summary>
        private static Type Implement() {
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(typeof(T).Name + "Row"), AssemblyBuilderAccess.Run);
            TypeBuilder type = assembly.DefineDynamicModule(typeof(T).Name + "Row").DefineType(typeof(T).Name + "Row", TypeAttributes.Public, typeof(T));
            foreach (PropertyInfo p in columns) {
                FieldBuilder field = type.DefineField("_" + p.Name, p.PropertyType, FieldAttributes.Private);
                foreach (MethodInfo m in p.GetAccessors()) {
                    if (!m.IsAbstract)
                        continue;
                    MethodBuilder method = type.DefineMethod(m.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                        m.ReturnType, Array.ConvertAll(m.GetParameters(), a => a.ParameterType));
                    ILGenerator il = method.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    if (m.ReturnType == typeof(void)) {
                        il.Emit(OpCodes.Ldarg_1);
                        il.Emit(OpCodes.Stfld, field);
                    } else {
                        il.Emit(OpCodes.Ldfld, field);
                    }
                    il.Emit(OpCodes.Ret);
                    type.DefineMethodOverride(method, m);
                }
            }
            return type.CreateType();
        }
    }
}
