/*
 * Stores folder permissions as bit flags in one integer Role: bit 0 is access, bit 1 upload and
 * bit 2 delete. These flags are exposed as boolean properties that are not persisted separately,
 * so every read and write goes through Role. Per-user and per-group subclasses add the grantee's
 * ID and joined name. Their collections throw on Add when that grantee is already present.
 */
using System;

using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Security;

namespace QUASALIA.BaseFunctions.BO
{
    /// <summary>
    /// 单个文档目录的权限定义
    /// </summary>
    [Serializable]
    [KeyField("ID", KeyGenType.NoneKey)]
    public class DocFolderRole
    {
        public long ID { get; set; }

        public long DocFolder_ID { get; set; }

        public int Role { get; set; }

        [LogicName("访问")]
        [NonDmoProperty]
        public bool CanAccess
        {
            get { return GetBool(this.Role, 0); }
            set { this.Role = SetBool(this.Role, 0, value); }
        }

        [LogicName("上传")]
        [NonDmoProperty]
        public bool CanUpload
        {
            get { return GetBool(this.Role, 1); }
            set { this.Role = SetBool(this.Role, 1, value); }
        }

        [LogicName("删除")]
        [NonDmoProperty]
        public bool CanDelete
        {
            get { return GetBool(this.Role, 2); }
            set { this.Role = SetBool(this.Role, 2, value); }
        }

        /// <summary>
        /// Math.Pow(2, position) builds the mask, so position 2 gives 4. For example, role 5
        /// (binary 101) &amp; 4 is nonzero, so CanDelete reads true.
        /// </summary>
        static bool GetBool(int role, int position)
        {
            return (role & Convert.ToInt32(Math.Pow(2, position))) > 0;
        }

        static int SetBool(int role, int position, bool value)
        {
            int n = Convert.ToInt32(Math.Pow(2, position));
            if(value)
                return role | n;
            else
                return ~(~role | n);
        }
    }

    /// <summary>
    /// 附件目录-用户组权限
    /// </summary>
    [BOClass]
    [Serializable]
    [DFClass]
    public class DocFolderRole_Group : DocFolderRole
    {
        public long Group_ID { get; set; }

        [Join("Group_ID", "ID")]
        [ReferenceTo(typeof(Group), "Name")]
        [LogicName("用户组名")]
        public string Group_Name { get; set; }
    }

    /// <summary>
    /// 附件目录权限 用户组权限集合
    /// </summary>
    [Serializable]
    public class DocFolderRole_Groups : DmoCollection<DocFolderRole_Group>
    {
        /// <summary>
        /// Does a linear scan comparing only Group_ID. A match throws before base.Add runs, and the
        /// message uses the incoming Group_Name.
        /// </summary>
        public override int Add(DocFolderRole_Group dmo)
        {
            foreach (var g in this)
                if (g.Group_ID == dmo.Group_ID)
                    throw new Exception(string.Format("不能重复添加用户组:{0}", dmo.Group_Name));
            return base.Add(dmo);
        }
    }

    /// <summary>
    /// 附件目录权限-用户权限
    /// </summary>
    [BOClass]
    [Serializable]
    [DFClass]
    public class DocFolderRole_User : DocFolderRole
    {
        public long User_ID { get; set; }

        [LogicName("用户名")]
        [Join("User_ID", "ID")]
        [ReferenceTo(typeof(WpfUser), "Name")]
        public string User_Name { get; set; }
    }

    /// <summary>
    /// 附件目录权限-用户权限集合
    /// </summary>
    [Serializable]
    public class DocFolderRole_Users : DmoCollection<DocFolderRole_User>
    {
        /// <summary>
        /// Same duplicate rule as the group collection, keyed on User_ID. The collection is left
        /// unchanged when the exception is thrown.
        /// </summary>
        public override int Add(DocFolderRole_User dmo)
        {
            foreach (var u in this)
                if (u.User_ID == dmo.User_ID)
                    throw new Exception(string.Format("不能重复添加用户:{0}", dmo.User_Name));

            return base.Add(dmo);
        }
    }

}
