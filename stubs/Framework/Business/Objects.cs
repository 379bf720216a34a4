// Stand-in for the maker's framework: the base business objects, the framework's own objects
// (users, groups, organizations, departments, the user profile) and the message types.
using System;
using System.Linq;
using FendaVan.WPFFrameworks;
using FendaVan.WPFFrameworks.Utils;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace FendaVan.WPFFrameworks
{
    [Serializable]
    public class Base { }

    [Serializable]
    public class Entity : Base
    {
        public long ID { get; set; }
        [LogicName("创建日期")]
        public DateTime CreateDate { get; set; }
        [LogicName("修改日期")]
        public DateTime ModifyDate { get; set; }
        [LogicName("锁定")]
        public bool IsLocked { get; set; }
        [LogicName("备注")]
        public string Remark { get; set; }
        public int RowVersion { get; set; }
    }

    [Serializable]
    public class Bill : Entity
    {
        public long? CreateUser_ID { get; set; }
        [LogicName("创建人")]
        [Join("CreateUser_ID", "ID")]
        [ReferenceTo(typeof(FendaVan.WebPluginFramework.WpfUser), "Name")]
        public string CreateUser_Name { get; set; }
        public long? ModifyUser_ID { get; set; }
        [LogicName("修改人")]
        [Join("ModifyUser_ID", "ID")]
        [ReferenceTo(typeof(FendaVan.WebPluginFramework.WpfUser), "Name")]
        public string ModifyUser_Name { get; set; }
        public long? CheckUser_ID { get; set; }
        [LogicName("审核人")]
        [Join("CheckUser_ID", "ID")]
        [ReferenceTo(typeof(FendaVan.WebPluginFramework.WpfUser), "Name")]
        public string CheckUser_Name { get; set; }
        [LogicName("审核日期")]
        public DateTime? CheckDate { get; set; }
        [LogicName("单据状态")]
        public NameValueTemplate.单据状态 BillState { get; set; }
    }

    [Serializable]
    public class DeptBill : Bill
    {
        [LogicName("部门")]
        public long? Dept_ID { get; set; }
        [LogicName("部门")]
        [Join("Dept_ID", "ID")]
        [ReferenceTo(typeof(Department), "Name")]
        public string Dept_Name { get; set; }
        [Join("Dept_ID", "ID")]
        [ReferenceTo(typeof(Department), "Depth")]
        public int? Dept_Depth { get; set; }
        [NonDmoProperty]
        public string Dept_TreeName { get { return TreeUtil.GetTreePrefix(Dept_Depth) + Dept_Name; } }
    }

    [Serializable]
    public class BaseInfo : Entity
    {
        [LogicName("名称")]
        [DFNotEmpty]
        public string Name { get; set; }
        [LogicName("启用")]
        public bool Available { get; set; } = true;
    }

    /// <summary>A tree node: ParentID 0 at the top (Depth 1); TreePath orders children after their parent.</summary>
    [Serializable]
    public class TreeBaseInfo : BaseInfo
    {
        [LogicName("上级")]
        public long ParentID { get; set; }
        public int Depth { get; set; }
        public string TreePath { get; set; }
    }

    [Serializable]
    [LogicName("授权机构")]
    public class Organization : TreeBaseInfo { }

    [Serializable]
    [LogicName("部门")]
    public class Department : TreeBaseInfo { }

    /// <summary>One row per user, keyed by UserID.</summary>
    [Serializable]
    [BOClass]
    [MapToTable("Frameworks_UserProfile")]
    [KeyField("UserID", KeyGenType.NoneKey)]
    public class Frameworks_UserProfile
    {
        public long UserID { get; set; }
        public string SheetFolderRoles { get; set; }
    }

    /// <summary>An input remembered for its kind (e.g. 问答关键字), offered again by memo inputs.</summary>
    [Serializable]
    [BOClass]
    public class Frameworks_MemoInput : Entity
    {
        public string Kind { get; set; }
        public string Text { get; set; }
    }

    public static class NameValueTemplate
    {
        public enum 单据状态 { 未审核, 已审核 }
        public enum ExternalMessageType { 短信, 收到短信 }
        public enum ExternalMessageStatus { 待发送, 发送成功 }
    }

    public class ExternalMessage
    {
        public NameValueTemplate.ExternalMessageType Type { get; set; }
        public NameValueTemplate.ExternalMessageStatus Status { get; set; }
        public string Sender { get; set; }
        public string Receiver { get; set; }
        public string Content { get; set; }
        public DateTime? SendTime { get; set; }
        public string ForeignID { get; set; }
    }

    public interface ISMSender
    {
        void Send(ExternalMessage message);
    }

    public interface ISMReceiver
    {
        System.Collections.Generic.IList<ExternalMessage> Receive();
        void Clear(string foreignID);
    }
}

namespace FendaVan.WebPluginFramework
{
    /// <summary>An application user; Roles holds its role strings separated by ';' ("*" is every role).</summary>
    [Serializable]
    public class WpfUser : BaseInfo
    {
        public string Password { get; set; }
        public string Roles { get; set; }
        public long? Organization_ID { get; set; }

        public bool IsInRole(string role)
        {
            return Roles == "*" || (Roles ?? "").Split(';').Contains(role);
        }

        internal static WpfUser Find(string name)
        {
            using (var s = Dmo.NewSession())
            {
                var q = new DmoQuery(typeof(WpfUser));
                q.Where.Conditions.Add(DQCondition.EQ("Name", name));
                return s.ExecuteList(q).Cast<WpfUser>().FirstOrDefault();
            }
        }
    }
}

namespace FendaVan.WebPluginFramework.Security
{
    [Serializable]
    public class Group : BaseInfo { }

    [Serializable]
    public class GroupUser : Entity
    {
        public long Group_ID { get; set; }
        public long User_ID { get; set; }
    }
}
