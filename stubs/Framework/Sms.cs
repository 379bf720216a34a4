// Stand-in for the EIE short-message platform's COM API (Interop.EIE) and for the maker's SQL
// helper (Forks.Utils.Data.SqlUtil), plus namespaces that the pages import.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Interop.EIE
{
    public class SubmitSMClass
    {
        public string AtTime { get; set; }
        public string SourceAddr { get; set; }
        public string DestAddr { get; set; }
        public string Content { get; set; }
        public string ServiceID { get; set; }
        public string FeeType { get; set; }
        public string FeeCode { get; set; }
        public string MessageID { get; set; }
        public byte StateReport { get; set; }
        public byte SMType { get; set; }
        public byte DestAddrType { get; set; }
    }

    /// <summary>
    /// A plain platform: its "database" is the file named by the server argument, its one account
    /// the user and password it was initialized with; a submitted message is appended to the file.
    /// It returns the platform's error codes.
    /// </summary>
    public class EieConnectionClass
    {
        string mFile, mUser, mPassword;
        bool mLoggedIn;

        public int EieInitialize(string dbServer, string dbUser, string dbPassword)
        {
            if (mFile != null) return -1013;
            if (string.IsNullOrEmpty(dbServer)) return -1005;
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(dbServer)))) return -1002;
            mFile = dbServer;
            mUser = dbUser;
            mPassword = dbPassword;
            return 0;
        }

        public int EieLogin(string user, string password)
        {
            if (mFile == null) return -1001;
            if (user != mUser) return -1054;
            if (password != mPassword) return -1059;
            mLoggedIn = true;
            return 0;
        }

        public int SubmitSM(SubmitSMClass sm)
        {
            if (!mLoggedIn) return -1061;
            if (!Regex.IsMatch(sm.SourceAddr ?? "", @"^\d+$")) return -1031;
            if (!Regex.IsMatch(sm.DestAddr ?? "", @"^\d+$")) return -1032;
            if (string.IsNullOrEmpty(sm.Content)) return -1033;
            File.AppendAllText(mFile, sm.AtTime + "\t" + sm.SourceAddr + "\t" + sm.DestAddr + "\t" + sm.Content.Replace("\n", " ") + Environment.NewLine);
            return 0;
        }

        public int EieLogout()
        {
            if (!mLoggedIn) return -1061;
            mLoggedIn = false;
            return 0;
        }

        public int EieUninitialize()
        {
            if (mFile == null) return -1001;
            mFile = null;
            mLoggedIn = false;
            return 0;
        }
    }
}

namespace Forks.Utils.Data
{
    /// <summary>Runs SQL on the SQLite file named by the connection string's Database.</summary>
    public class SqlUtil : IDisposable
    {
        readonly SqliteConnection mConn;

        public SqlUtil(string connectionString)
        {
            var db = connectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .First(p => p[0].Trim().Equals("Database", StringComparison.OrdinalIgnoreCase))[1].Trim();
            mConn = new SqliteConnection("Data Source=" + db);
            mConn.Open();
        }

        /// <summary>parameterNames: the names joined by ';', in the order of the values.</summary>
        public int ExecuteNonQuery(string sql, string parameterNames, object[] parameterValues)
        {
            using (var c = mConn.CreateCommand())
            {
                c.CommandText = sql;
                var names = parameterNames.Split(';');
                for (int i = 0; i < names.Length; i++)
                    c.Parameters.AddWithValue(names[i], parameterValues[i] ?? DBNull.Value);
                return c.ExecuteNonQuery();
            }
        }

        public void Dispose() { mConn.Dispose(); }
    }
}

namespace FendaVan.WPFFrameworks.Filters { internal static class NamespaceMarker { } }
namespace FendaVan.WebPluginFramework.Profiles { internal static class NamespaceMarker { } }
namespace Forks.Utils.Collections { internal static class NamespaceMarker { } }
namespace Forks.Utils.TypeConverter { internal static class NamespaceMarker { } }
namespace Forks.Web.Pages.CustomProperties { internal static class NamespaceMarker { } }
namespace Forks.Web.Pages.UI { internal static class NamespaceMarker { } }
