using System;
using System.IO;
using System.Linq;
using FendaVan.WebPluginFramework;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test gets a new SQLite file, seeded by the framework at its first use, signed in as admin.</summary>
    public abstract class DbTest : IDisposable
    {
        protected readonly string DbFile = Path.Combine(Path.GetTempPath(), "enterprise-test-" + Guid.NewGuid().ToString("N") + ".db");

        protected DbTest(string before = null)
        {
            if (before != null)
                Sql(before);
            DmoDatabase.File = DbFile;
            BLContext.User = User("admin");
        }

        protected static WpfUser User(string name)
        {
            using (var s = Dmo.NewSession())
            {
                var q = new DmoQuery(typeof(WpfUser));
                q.Where.Conditions.Add(DQCondition.EQ("Name", name));
                return s.ExecuteList(q).Cast<WpfUser>().Single();
            }
        }

        /// <summary>Runs SQL on the file directly and returns the first value, if any.</summary>
        protected object Sql(string sql) { return Site.Sql(DbFile, sql); }

        public void Dispose()
        {
            BLContext.User = null;
            DmoDatabase.File = null;
            File.Delete(DbFile);
        }
    }
}
