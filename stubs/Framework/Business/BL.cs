// Stand-in for the maker's business-logic layer: BIFactory and its call wrapper, the BL base
// classes and interfaces, BLContext, and the user-profile BL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Web;
using FendaVan.WebControls2;
using FendaVan.WebPluginFramework;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace Forks.EnterpriseServices.BusinessInterfaces
{
    public static class BIFactory
    {
        /// <summary>The class named by the interface's [BusinessInterface], wrapped so that each call runs in one session.</summary>
        public static T Create<T>()
        {
            return (T)new BLProxy(typeof(T)).GetTransparentProxy();
        }

        /// <summary>A BL created from inside another joins the caller's session (the thread's current one).</summary>
        public static T Create<T>(BCWrapClassType wrapType, object caller)
        {
            return Create<T>();
        }

        class BLProxy : RealProxy
        {
            readonly object mTarget;

            public BLProxy(Type face) : base(face)
            {
                var attr = (BusinessInterfaceAttribute)Attribute.GetCustomAttribute(face, typeof(BusinessInterfaceAttribute));
                mTarget = Activator.CreateInstance(attr.ImplementationType);
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var args = call.Args;
                try
                {
                    var r = DmoSession.Run(() => call.MethodBase.Invoke(mTarget, args));
                    return new ReturnMessage(r, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }
        }
    }
}

namespace FendaVan.WebPluginFramework
{
    public class BLContext
    {
        [ThreadStatic] static WpfUser sUser;

        public static DateTime Now { get { return DateTime.Now; } }

        /// <summary>The user a test or a background task set on this thread, else the signed-in user of the request.</summary>
        public static WpfUser User
        {
            get
            {
                if (sUser != null)
                    return sUser;
                var ctx = HttpContext.Current;
                if (ctx == null || ctx.User == null || !ctx.User.Identity.IsAuthenticated)
                    return null;
                var u = ctx.Items["BLContext.User"] as WpfUser;
                if (u == null)
                    ctx.Items["BLContext.User"] = u = WpfUser.Find(ctx.User.Identity.Name);
                return u;
            }
            set { sUser = value; }
        }

        public static BLContextData Current { get { return new BLContextData(); } }
    }

    public class BLContextData
    {
        public WpfUser User { get { return BLContext.User; } }
    }
}

namespace FendaVan.WPFFrameworks
{
    public interface IBaseBL<T> { }

    public interface IEntityBL<T> : IBaseBL<T>
    {
        T Load(long id);
        T LoadMinDmo(long id);
        void Insert(T dmo);
        void Update(T dmo);
        void Delete(T dmo);
        void Lock(T dmo);
        void UnLock(T dmo);
    }

    public interface IBaseInfoBL<T> : IEntityBL<T> { }

    public interface ITreeBaseInfoBL<T> : IBaseInfoBL<T> { }

    public interface IBillBL<T> : IEntityBL<T>
    {
        void Check(T dmo);
        void UnCheck(T dmo);
    }

    public class BaseBL<T> : IBaseBL<T>
    {
        /// <summary>The session of the running business call.</summary>
        protected IDmoSession Session
        {
            get { return DmoSession.Current ?? throw new InvalidOperationException("没有业务会话"); }
        }
    }

    public class EntityBL<T> : BaseBL<T>, IEntityBL<T> where T : Entity, new()
    {
        public T Load(long id)
        {
            return (T)((DmoSession)Session).Load(typeof(T), id);
        }

        /// <summary>An object with only MinDmoProperties filled, or null.</summary>
        public T LoadMinDmo(long id)
        {
            var props = MinDmoProperties;
            var dom = new DQueryDom(new JoinAlias(typeof(T)));
            foreach (var p in props)
                dom.Columns.Add(DQSelectColumn.Field(p));
            dom.Where.Conditions.Add(DQCondition.EQ("ID", id));
            using (var rdr = Session.ExecuteReader(dom))
            {
                if (!rdr.Read())
                    return null;
                var dmo = new T();
                for (int i = 0; i < props.Count; i++)
                    typeof(T).GetProperty(props[i]).SetValue(dmo, rdr[i]);
                return dmo;
            }
        }

        public void Insert(T dmo)
        {
            beforeInsert(dmo);
            Validate(dmo);
            doInsert(dmo);
            MemoList.Saved(dmo, (DmoSession)Session);
        }

        public void Update(T dmo)
        {
            beforeUpdate(dmo);
            Validate(dmo);
            doUpdate(dmo);
            MemoList.Saved(dmo, (DmoSession)Session);
        }

        /// <summary>A [DFNotEmpty] property that is null or empty stops the save with its LogicName.</summary>
        static void Validate(T dmo)
        {
            foreach (var p in typeof(T).GetProperties().Where(p => p.IsDefined(typeof(DFNotEmptyAttribute), true)))
            {
                var v = p.GetValue(dmo);
                if (v == null || (v is string s && s.Trim().Length == 0))
                    throw new Exception(new DFInfo(typeof(T)).Fields[p.Name].LogicName + "不能为空");
            }
        }

        public void Delete(T dmo)
        {
            doDelete(dmo);
        }

        public void Lock(T dmo)
        {
            ((DmoSession)Session).UpdateColumn(dmo, "IsLocked", true);
        }

        public void UnLock(T dmo)
        {
            ((DmoSession)Session).UpdateColumn(dmo, "IsLocked", false);
        }

        protected virtual List<string> MinDmoProperties
        {
            get { return new List<string> { "ID", "IsLocked" }; }
        }

        protected virtual void beforeInsert(T dmo)
        {
            dmo.CreateDate = dmo.ModifyDate = BLContext.Now;
        }

        protected virtual void doInsert(T dmo)
        {
            Session.Insert(dmo);
        }

        protected virtual void beforeUpdate(T dmo)
        {
            dmo.ModifyDate = BLContext.Now;
            dmo.RowVersion++;
        }

        protected virtual void doUpdate(T dmo)
        {
            Session.Update(dmo);
        }

        protected virtual void doDelete(T dmo)
        {
            Session.Delete(dmo);
        }
    }

    public class BaseInfoBL<T> : EntityBL<T>, IBaseInfoBL<T> where T : BaseInfo, new() { }

    public class TreeBaseInfoBL<T> : BaseInfoBL<T>, ITreeBaseInfoBL<T> where T : TreeBaseInfo, new()
    {
        protected override void doInsert(T dmo)
        {
            base.doInsert(dmo);
            Place((DmoSession)Session, dmo);
        }

        protected override void doUpdate(T dmo)
        {
            base.doUpdate(dmo);
            Place((DmoSession)Session, dmo);
        }

        /// <summary>Sets Depth and TreePath from the parent, and moves the node's descendants with it.</summary>
        internal static void Place(DmoSession s, TreeBaseInfo dmo)
        {
            string oldPath = dmo.TreePath;
            int oldDepth = dmo.Depth;
            var parent = dmo.ParentID == 0 ? null : (TreeBaseInfo)s.Load(dmo.GetType(), dmo.ParentID);
            s.UpdateColumn(dmo, "Depth", parent == null ? 1 : parent.Depth + 1);
            s.UpdateColumn(dmo, "TreePath", (parent == null ? "" : parent.TreePath) + dmo.ID.ToString("D10") + "/");
            if (!string.IsNullOrEmpty(oldPath) && oldPath != dmo.TreePath)
                s.Exec("UPDATE \"" + DmoMeta.Of(dmo.GetType()).Table + "\" SET TreePath = @p0 || substr(TreePath, @p1), Depth = Depth + @p2"
                    + " WHERE substr(TreePath, 1, @p3) = @p4 AND ID <> @p5",
                    new object[] { dmo.TreePath, oldPath.Length + 1, dmo.Depth - oldDepth, oldPath.Length, oldPath, dmo.ID });
        }
    }

    public class BillBL<T> : EntityBL<T>, IBillBL<T> where T : Bill, new()
    {
        protected override List<string> MinDmoProperties
        {
            get
            {
                var r = base.MinDmoProperties;
                r.Add("BillState");
                return r;
            }
        }

        protected override void beforeInsert(T dmo)
        {
            base.beforeInsert(dmo);
            dmo.CreateUser_ID = dmo.ModifyUser_ID = BLContext.User?.ID;
            BeforeSave(dmo);
        }

        protected override void beforeUpdate(T dmo)
        {
            base.beforeUpdate(dmo);
            dmo.ModifyUser_ID = BLContext.User?.ID;
            BeforeSave(dmo);
        }

        /// <summary>Runs before a bill is inserted or updated; an exception stops the save.</summary>
        protected virtual void BeforeSave(T dmo) { }

        /// <summary>审核: the bill becomes 已审核 with the check date and user.</summary>
        public void Check(T dmo)
        {
            var s = (DmoSession)Session;
            s.UpdateColumn(dmo, "BillState", NameValueTemplate.单据状态.已审核);
            s.UpdateColumn(dmo, "CheckDate", (DateTime?)BLContext.Now);
            s.UpdateColumn(dmo, "CheckUser_ID", BLContext.User?.ID);
        }

        public void UnCheck(T dmo)
        {
            var s = (DmoSession)Session;
            s.UpdateColumn(dmo, "BillState", NameValueTemplate.单据状态.未审核);
            s.UpdateColumn(dmo, "CheckDate", null);
            s.UpdateColumn(dmo, "CheckUser_ID", null);
        }
    }

    [Forks.EnterpriseServices.BusinessInterfaces.BusinessInterface(typeof(Frameworks_UserProfileBL))]
    public interface IFrameworks_UserProfileBL
    {
        Frameworks_UserProfile Load();
        Frameworks_UserProfile Load(long userID);
        void Save(Frameworks_UserProfile profile);
    }

    public class Frameworks_UserProfileBL : BaseBL<Frameworks_UserProfile>, IFrameworks_UserProfileBL
    {
        /// <summary>The signed-in user's profile.</summary>
        public Frameworks_UserProfile Load()
        {
            return Load(BLContext.User.ID);
        }

        /// <summary>The user's profile, or a new empty one.</summary>
        public Frameworks_UserProfile Load(long userID)
        {
            return (Frameworks_UserProfile)((DmoSession)Session).Load(typeof(Frameworks_UserProfile), userID)
                ?? new Frameworks_UserProfile { UserID = userID };
        }

        public void Save(Frameworks_UserProfile profile)
        {
            if (Session.Update(profile) == 0)
                Session.Insert(profile);
        }
    }
}
