// Stand-in for the maker's framework: tree, BL and string helpers, the background task queue and
// the seed of a new database (the stand-in sign-in service's users, groups, organizations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Security;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace FendaVan.WPFFrameworks.Utils
{
    public static class TreeUtil
    {
        const char Indent = '　';

        /// <summary>The indentation of a node of that depth: none at the top (depth 1).</summary>
        public static string GetTreePrefix(int? depth)
        {
            return depth > 1 ? new string(Indent, (depth.Value - 1) * 2) : "";
        }

        /// <summary>Orders a tree so that each node follows its parent.</summary>
        public static void AddTreeOrderBy(DQOrderBy orderBy)
        {
            orderBy.Expressions.Add(DQOrderByExpression.Create("TreePath"));
        }

        /// <summary>The name inside a tree display text (prefix + name), or null for none.</summary>
        public static object GetPropertyByTreeName(string treeName)
        {
            var name = (treeName ?? "").TrimStart(Indent);
            return name.Length == 0 ? null : name;
        }
    }

    public static class BLUtil
    {
        public static void UpdateEntityProperty(object dmo, string property, object value, IDmoSession session)
        {
            ((DmoSession)session).UpdateColumn(dmo, property, value);
        }

        public static TValue GetDmoProperty<TDmo, TValue>(long id, string property)
        {
            using (var s = Dmo.NewSession())
            {
                var q = new DQueryDom(new JoinAlias(typeof(TDmo)));
                q.Columns.Add(DQSelectColumn.Field(property));
                q.Where.Conditions.Add(DQCondition.EQ("ID", id));
                return (TValue)s.ExecuteScalar(q);
            }
        }
    }

    public static class StringUtil
    {
        static readonly Regex Field = new Regex(@"<(input|textarea|select)\b[^>]*>", RegexOptions.IgnoreCase);
        static readonly Regex Name = new Regex(@"\sname\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.IgnoreCase);

        static readonly Regex Radio = new Regex(@"\stype\s*=\s*[""']?radio\b", RegexOptions.IgnoreCase);

        /// <summary>Gives each input, textarea and select of a custom form a name of its own: cf1, cf2, ...; radio buttons that share a name share one.</summary>
        public static string DoCustomHtmlMark(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            int n = 0;
            var radios = new Dictionary<string, string>();
            return Field.Replace(html, m =>
            {
                var name = Name.Match(m.Value);
                var group = name.Success && Radio.IsMatch(m.Value) ? name.Groups[1].Value.Trim('"', '\'') : null;
                if (group == null || !radios.TryGetValue(group, out var cf))
                    cf = "cf" + ++n;
                if (group != null)
                    radios[group] = cf;
                return Name.Replace(m.Value, "").Insert(m.Groups[1].Length + 1, " name=\"" + cf + "\"");
            });
        }
    }
}

namespace FendaVan.WebPluginFramework.QueueTasks
{
    public abstract class QueueTaskBase
    {
        internal WpfUser User;

        /// <summary>True keeps a second task of this type out while one waits or runs.</summary>
        protected internal virtual bool SingleTaskInQueue { get { return false; } }

        public abstract void Execute(QueueTaskContext context);

        public abstract string Name { get; }
    }

    public class QueueTaskContext { }

    /// <summary>Runs tasks one at a time on a background thread, as the user who queued them; a failure goes to the log (standard error).</summary>
    public static class QueueTaskService
    {
        static readonly Queue<QueueTaskBase> sQueue = new Queue<QueueTaskBase>();
        static QueueTaskBase sRunning;
        static Thread sWorker;

        public static void Add(QueueTaskBase task)
        {
            lock (sQueue)
            {
                if (task.SingleTaskInQueue && (sRunning?.GetType() == task.GetType() || sQueue.Any(t => t.GetType() == task.GetType())))
                    throw new Exception("任务“" + task.Name + "”已在队列中");
                task.User = BLContext.User;
                sQueue.Enqueue(task);
                if (sWorker == null)
                {
                    sWorker = new Thread(Work) { IsBackground = true, Name = "QueueTaskService" };
                    sWorker.Start();
                }
                Monitor.Pulse(sQueue);
            }
        }

        static void Work()
        {
            while (true)
            {
                QueueTaskBase task;
                lock (sQueue)
                {
                    while (sQueue.Count == 0)
                        Monitor.Wait(sQueue);
                    task = sRunning = sQueue.Dequeue();
                }
                BLContext.User = task.User;
                try
                {
                    task.Execute(new QueueTaskContext());
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("任务“" + task.Name + "”失败: " + e.Message);
                }
                finally
                {
                    lock (sQueue)
                        sRunning = null;
                }
            }
        }
    }
}

namespace Forks.EnterpriseServices.DomainObjects2
{
    /// <summary>Fills a new database: two organizations and two departments (one under the other), two users and two groups.</summary>
    internal static class Seed
    {
        internal static void Run(DmoSession s)
        {
            if ((long)s.Scalar("SELECT COUNT(*) FROM \"WpfUser\"") > 0)
                return;
            var orgs = Tree<Organization>(s, "总部", "分部");
            Tree<Department>(s, "总经办", "业务部");
            var admin = new WpfUser { Name = "admin", Password = "admin", Roles = "*", Organization_ID = orgs[0].ID };
            var user = new WpfUser
            {
                Name = "user", Password = "user", Organization_ID = orgs[1].ID,
                Roles = "BaseFunctions.公告.访问;BaseFunctions.公告.新建;BaseFunctions.问答.提问;BaseFunctions.问答.回答"
            };
            s.Insert(admin);
            s.Insert(user);
            foreach (var g in new[] { Tuple.Create("管理员组", admin), Tuple.Create("业务组", user) })
            {
                var group = new FendaVan.WebPluginFramework.Security.Group { Name = g.Item1 };
                s.Insert(group);
                s.Insert(new GroupUser { Group_ID = group.ID, User_ID = g.Item2.ID });
            }
        }

        static List<T> Tree<T>(DmoSession s, params string[] names) where T : TreeBaseInfo, new()
        {
            var list = new List<T>();
            foreach (var name in names)
            {
                var node = new T { Name = name, ParentID = list.Count > 0 ? list[list.Count - 1].ID : 0 };
                s.Insert(node);
                TreeBaseInfoBL<T>.Place(s, node);
                list.Add(node);
            }
            return list;
        }
    }
}

namespace FendaVan.WPFFrameworks
{
    public static class AuthorizeUtil
    {
        /// <summary>Keeps the rows whose organization is empty, or is the signed-in user's own or one under it.</summary>
        public static void AddOrganizationAuthorising(DQueryDom query, string organizationProperty)
        {
            var allowed = new List<IDQExpression> { DQCondition.EQ(organizationProperty, null) };
            var user = BLContext.User;
            if (user?.Organization_ID != null)
                using (var s = (DmoSession)Dmo.NewSession())
                {
                    var own = (Organization)s.Load(typeof(Organization), user.Organization_ID.Value);
                    var q = new DQueryDom(new JoinAlias(typeof(Organization)));
                    q.Columns.Add(DQSelectColumn.Field("ID"));
                    q.Where.Conditions.Add(DQCondition.Like("TreePath", own.TreePath + "%"));
                    allowed.AddRange(s.Rows(q, new List<Type>()).Select(r => DQCondition.EQ(organizationProperty, r[0])));
                }
            query.Where.Conditions.Add(DQCondition.Or(allowed.ToArray()));
        }
    }
}
