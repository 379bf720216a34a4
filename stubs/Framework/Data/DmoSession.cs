// Stand-in for the maker's data sessions: one SQLite connection per session, a transaction per
// business call, tables made from the business-object classes, the seed and the data patches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using FendaVan.WebPluginFramework.Install;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Mono.Data.Sqlite;

namespace Forks.EnterpriseServices.DomainObjects2
{
    public interface IDmoSession : IDisposable
    {
        IDQDataReader ExecuteReader(DQueryDom query);
        object ExecuteScalar(DQueryDom query);
        IList ExecuteList(DmoQuery query);
        int ExecuteNonQuery(DQDeleteDom dom);
        object ExecuteSqlScalar(string sql);
        void Insert(object dmo);
        int Update(object dmo);
        void Delete(object dmo);
        void AddNew(object dmo);
        void AddUpdate(object dmo);
    }

    public static class Dmo
    {
        public static IDmoSession NewSession() { return new DmoSession(false); }

        public static IDmoSession NewSession(int arg0, SessionBehaviors behaviors, IsolationLevel isolationLevel) { return new DmoSession(false); }
    }

    internal class DQDataReader : IDQDataReader
    {
        readonly List<object[]> mRows;
        int mIndex = -1;
        internal DQDataReader(List<object[]> rows) { mRows = rows; }
        public bool Read() { return ++mIndex < mRows.Count; }
        public object this[int index] { get { return mRows[mIndex][index]; } }
        public void Dispose() { }
    }

    /// <summary>
    /// Sessions of the process take turns (one SQLite writer at a time); a business call's session
    /// is the thread's Current one, and nested calls join it.
    /// </summary>
    internal class DmoSession : IDmoSession
    {
        static readonly object Gate = new object();
        [ThreadStatic] internal static DmoSession Current;

        readonly SqliteConnection mConn;
        SqliteTransaction mTx;
        readonly List<Action> mQueue = new List<Action>();

        internal DmoSession(bool transaction)
        {
            Monitor.Enter(Gate);
            try
            {
                mConn = DmoDatabase.Connect();
                if (transaction)
                    mTx = mConn.BeginTransaction();
            }
            catch
            {
                Monitor.Exit(Gate);
                throw;
            }
        }

        /// <summary>Runs a business call in the thread's session, or in a new one that commits at its end.</summary>
        internal static object Run(Func<object> body)
        {
            if (Current != null)
                return body();
            using (var s = new DmoSession(true))
            {
                Current = s;
                try
                {
                    var r = body();
                    s.Commit();
                    return r;
                }
                finally
                {
                    Current = null;
                }
            }
        }

        internal void Commit()
        {
            Flush();
            mTx?.Commit();
            mTx = null;
        }

        void Flush()
        {
            while (mQueue.Count > 0)
            {
                var a = mQueue[0];
                mQueue.RemoveAt(0);
                a();
            }
        }

        public void Dispose()
        {
            try
            {
                if (mTx == null)
                    Flush();
            }
            finally
            {
                mTx?.Dispose();
                mConn.Dispose();
                Monitor.Exit(Gate);
            }
        }

        internal int Exec(string sql, IList<object> ps = null)
        {
            using (var c = Command(sql, ps))
                return c.ExecuteNonQuery();
        }

        SqliteCommand Command(string sql, IList<object> ps)
        {
            var c = mConn.CreateCommand();
            c.CommandText = sql;
            c.Transaction = mTx;
            for (int i = 0; ps != null && i < ps.Count; i++)
                c.Parameters.AddWithValue("@p" + i, ps[i]);
            return c;
        }

        List<object[]> Rows(string sql, IList<object> ps, List<Type> types)
        {
            var rows = new List<object[]>();
            using (var c = Command(sql, ps))
            using (var r = c.ExecuteReader())
                while (r.Read())
                {
                    var row = new object[types.Count];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = DmoMeta.FromDb(r.GetValue(i), types[i]);
                    rows.Add(row);
                }
            return rows;
        }

        internal List<object[]> Rows(DQueryDom query, List<Type> types)
        {
            var ps = new List<object>();
            return Rows(SqlBuilder.Select(query, ps, types), ps, types);
        }

        public IDQDataReader ExecuteReader(DQueryDom query) { return new DQDataReader(Rows(query, new List<Type>())); }

        public object ExecuteScalar(DQueryDom query)
        {
            var rows = Rows(query, new List<Type>());
            return rows.Count > 0 ? rows[0][0] : null;
        }

        public IList ExecuteList(DmoQuery query)
        {
            var m = DmoMeta.Of(query.Type);
            var dom = new DQueryDom(new JoinAlias(query.Type));
            dom.Where.Conditions.AddRange(query.Where.Conditions);
            dom.OrderBy.Expressions.AddRange(query.OrderBy.Expressions);
            var names = m.LoadNames.ToList();
            dom.Columns.AddRange(names.Select(DQSelectColumn.Field));
            var list = new ArrayList();
            foreach (var row in Rows(dom, new List<Type>()))
            {
                var o = m.New();
                for (int i = 0; i < names.Count; i++)
                    m.Props[names[i]].SetValue(o, row[i]);
                foreach (var d in m.Details)
                {
                    var q = new DmoQuery(d.Type);
                    q.Where.Conditions.Add(DQCondition.EQ(d.Foreign, m.Props[d.Local].GetValue(o)));
                    var children = (IDmoCollection)Activator.CreateInstance(d.Prop.PropertyType);
                    foreach (var c in ExecuteList(q))
                        children.AddObject(c);
                    d.Prop.SetValue(o, children);
                }
                list.Add(o);
            }
            return list;
        }

        /// <summary>The object with that key, or null.</summary>
        internal object Load(Type type, object key)
        {
            var q = new DmoQuery(type);
            q.Where.Conditions.Add(DQCondition.EQ(DmoMeta.Of(type).Key.Name, key));
            var list = ExecuteList(q);
            return list.Count > 0 ? list[0] : null;
        }

        public int ExecuteNonQuery(DQDeleteDom dom)
        {
            var m = DmoMeta.Of(dom.Type);
            var ps = new List<object>();
            var b = new SqlBuilder(ps, new JoinAlias(dom.Type), "\"" + m.Table + "\"");
            return Exec("DELETE FROM \"" + m.Table + "\"" + b.Where(dom.Where), ps);
        }

        /// <summary>Runs given SQL Server SQL: a leading "select top N" becomes a LIMIT, and the sys catalog is refreshed.</summary>
        public object ExecuteSqlScalar(string sql)
        {
            var top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = "select " + sql.Substring(top.Length) + " limit " + top.Groups[1].Value;
            Exec("DELETE FROM sys.all_objects; DELETE FROM sys.all_columns;" +
                " INSERT INTO sys.all_objects SELECT rowid, name FROM main.sqlite_master WHERE type = 'table';" +
                " INSERT INTO sys.all_columns SELECT o.rowid, c.name FROM main.sqlite_master o JOIN pragma_table_info(o.name) c WHERE o.type = 'table'");
            return Scalar(sql);
        }

        internal object Scalar(string sql, params object[] ps)
        {
            using (var c = Command(sql, ps))
            {
                var v = c.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }

        public void Insert(object dmo)
        {
            var m = DmoMeta.Of(dmo.GetType());
            var cols = m.Columns.Where(c => !(m.AutoKey && c == m.Key)).ToList();
            Exec("INSERT INTO \"" + m.Table + "\" (" + string.Join(", ", cols.Select(c => "\"" + c.Name + "\"")) + ") VALUES ("
                + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")", cols.Select(c => DmoMeta.ToDb(c.GetValue(dmo))).ToList());
            if (m.AutoKey)
                m.Key.SetValue(dmo, DmoMeta.FromDb(Scalar("SELECT last_insert_rowid()"), m.Key.PropertyType));
            SaveDetails(m, dmo, false);
        }

        public int Update(object dmo)
        {
            var m = DmoMeta.Of(dmo.GetType());
            var cols = m.Columns.Where(c => c != m.Key).ToList();
            var ps = cols.Select(c => DmoMeta.ToDb(c.GetValue(dmo))).ToList();
            ps.Add(DmoMeta.ToDb(m.Key.GetValue(dmo)));
            int n = Exec("UPDATE \"" + m.Table + "\" SET " + string.Join(", ", cols.Select((c, i) => "\"" + c.Name + "\" = @p" + i))
                + " WHERE \"" + m.Key.Name + "\" = @p" + cols.Count, ps);
            SaveDetails(m, dmo, true);
            return n;
        }

        /// <summary>Sets one stored property of an object and writes that column alone.</summary>
        internal void UpdateColumn(object dmo, string property, object value)
        {
            var m = DmoMeta.Of(dmo.GetType());
            m.Props[property].SetValue(dmo, value);
            Exec("UPDATE \"" + m.Table + "\" SET \"" + property + "\" = @p0 WHERE \"" + m.Key.Name + "\" = @p1",
                new[] { DmoMeta.ToDb(value), DmoMeta.ToDb(m.Key.GetValue(dmo)) });
        }

        void SaveDetails(DmoMeta m, object dmo, bool replace)
        {
            foreach (var d in m.Details)
            {
                var key = m.Props[d.Local].GetValue(dmo);
                if (replace)
                    Exec("DELETE FROM \"" + DmoMeta.Of(d.Type).Table + "\" WHERE \"" + d.Foreign + "\" = @p0", new[] { DmoMeta.ToDb(key) });
                foreach (var c in (IEnumerable)d.Prop.GetValue(dmo) ?? new object[0])
                {
                    DmoMeta.Of(c.GetType()).Props[d.Foreign].SetValue(c, key);
                    Insert(c);
                }
            }
        }

        public void Delete(object dmo)
        {
            var m = DmoMeta.Of(dmo.GetType());
            foreach (var d in m.Details)
                Exec("DELETE FROM \"" + DmoMeta.Of(d.Type).Table + "\" WHERE \"" + d.Foreign + "\" = @p0", new[] { DmoMeta.ToDb(m.Props[d.Local].GetValue(dmo)) });
            Exec("DELETE FROM \"" + m.Table + "\" WHERE \"" + m.Key.Name + "\" = @p0", new[] { DmoMeta.ToDb(m.Key.GetValue(dmo)) });
        }

        public void AddNew(object dmo) { mQueue.Add(() => Insert(dmo)); }

        public void AddUpdate(object dmo) { mQueue.Add(() => Update(dmo)); }
    }

    /// <summary>
    /// The SQLite file: its path comes from File (a test), else the DB environment variable, else
    /// the site's appSettings "Database" (under the site's folder). At its first use in the process the tables are made or
    /// widened from the business-object classes, a new database is seeded, and each data patch
    /// that has not run yet runs once.
    /// </summary>
    public static class DmoDatabase
    {
        static readonly HashSet<string> sReady = new HashSet<string>();

        public static string File { get; set; }

        internal static string Path
        {
            get
            {
                var configured = ConfigurationManager.AppSettings["Database"];
                if (configured != null && System.Web.Hosting.HostingEnvironment.IsHosted)
                    configured = System.IO.Path.Combine(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, configured);
                return File ?? Environment.GetEnvironmentVariable("DB") ?? configured ?? "enterprise.db";
            }
        }

        internal static SqliteConnection Connect()
        {
            var path = Path;
            var conn = new SqliteConnection("Data Source=" + path);
            conn.Open();
            Exec(conn, "PRAGMA busy_timeout = 10000; ATTACH DATABASE ':memory:' AS sys;" +
                " CREATE TABLE sys.all_objects(object_id INTEGER, name TEXT); CREATE TABLE sys.all_columns(object_id INTEGER, name TEXT)");
            lock (sReady)
            {
                if (sReady.Add(path))
                {
                    try { Prepare(conn); }
                    catch { sReady.Remove(path); conn.Dispose(); throw; }
                }
            }
            return conn;
        }

        static void Exec(SqliteConnection conn, string sql, params object[] ps)
        {
            using (var c = conn.CreateCommand())
            {
                c.CommandText = sql;
                for (int i = 0; i < ps.Length; i++)
                    c.Parameters.AddWithValue("@p" + i, ps[i]);
                c.ExecuteNonQuery();
            }
        }

        static List<string> ColumnsOf(SqliteConnection conn, string table)
        {
            var r = new List<string>();
            using (var c = conn.CreateCommand())
            {
                c.CommandText = "SELECT name FROM pragma_table_info(@p0)";
                c.Parameters.AddWithValue("@p0", table);
                using (var rdr = c.ExecuteReader())
                    while (rdr.Read())
                        r.Add(rdr.GetString(0));
            }
            return r;
        }

        static void Prepare(SqliteConnection conn)
        {
            var types = ProjectTypes();
            foreach (var m in types.Where(IsDmo).Select(DmoMeta.Of).Where(m => m.Columns.Count > 0))
            {
                var have = ColumnsOf(conn, m.Table);
                var defs = m.Columns.Where(c => !have.Contains(c.Name)).Select(c =>
                {
                    if (m.AutoKey && c == m.Key)
                        return "\"" + c.Name + "\" INTEGER PRIMARY KEY AUTOINCREMENT";
                    var dc = (DbColumnAttribute)Attribute.GetCustomAttribute(c, typeof(DbColumnAttribute));
                    return "\"" + c.Name + "\" " + DmoMeta.SqlType(c.PropertyType)
                        + (dc != null && !dc.AllowNull ? " NOT NULL DEFAULT '" + dc.DefaultValue + "'" : "");
                }).ToList();
                if (have.Count == 0)
                    Exec(conn, "CREATE TABLE \"" + m.Table + "\" (" + string.Join(", ", defs) + ")");
                else
                    foreach (var d in defs)
                        Exec(conn, "ALTER TABLE \"" + m.Table + "\" ADD COLUMN " + d);
            }
            Exec(conn, "CREATE TABLE IF NOT EXISTS Frameworks_DataPatch(Name TEXT)");
            using (var s = new DmoSession(true))
            {
                Seed.Run(s);
                s.Commit();
            }
            foreach (var t in types.Where(t => t.IsDefined(typeof(DataPatchAttribute), false)).OrderBy(t => t.FullName))
            {
                using (var s = new DmoSession(true))
                {
                    if (s.Scalar("SELECT 1 FROM Frameworks_DataPatch WHERE Name = @p0", t.FullName) != null)
                        continue;
                    ((IDataPatch)Activator.CreateInstance(t)).Execute(new TransactionContext(s));
                    s.Exec("INSERT INTO Frameworks_DataPatch(Name) VALUES (@p0)", new object[] { t.FullName });
                    s.Commit();
                }
            }
        }

        static bool IsDmo(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && !typeof(Attribute).IsAssignableFrom(t)
                && (t.IsDefined(typeof(BOClassAttribute), false) || t.IsDefined(typeof(DFClassAttribute), false)
                    || t.IsDefined(typeof(MapToTableAttribute), false) || typeof(Base).IsAssignableFrom(t));
        }

        static List<Type> sProjectTypes;

        /// <summary>The types of this assembly and of every loaded or referenced assembly that uses it, found once.</summary>
        internal static IEnumerable<Type> ProjectTypes()
        {
            return sProjectTypes ?? (sProjectTypes = FindProjectTypes());
        }

        static List<Type> FindProjectTypes()
        {
            var me = typeof(DmoDatabase).Assembly;
            var seen = new Dictionary<string, Assembly>();
            var todo = new Stack<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (todo.Count > 0)
            {
                var a = todo.Pop();
                if (seen.ContainsKey(a.FullName) || (a != me && !a.GetReferencedAssemblies().Any(r => r.Name == me.GetName().Name)))
                    continue;
                seen[a.FullName] = a;
                foreach (var r in a.GetReferencedAssemblies())
                    try { todo.Push(Assembly.Load(r)); } catch (Exception) { }
            }
            return seen.Values.SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
            }).ToList();
        }
    }
}
