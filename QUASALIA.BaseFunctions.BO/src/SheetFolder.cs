/*
 * Holds the sheet folder tree, the folder permission type and the sheet template. SheetFolder
 * reads its parent's name by join and builds ParentTreeName from its depth. SheetFolderRole is an
 * in-memory set of nine flags. Parse turns a '|'-separated string of folder:bitmask entries into a
 * dictionary of roles, and Format writes such a dictionary back in the same form. SheetTemplate
 * adds an NText text body to a named base-info record.
 */
using System;
using System.Collections.Generic;

using System.Text;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WPFFrameworks.Utils;

namespace QUASALIA.BaseFunctions.BO
{
    [Serializable]
    [MapToTable("SheetFolder")]
    [DFCPrompt("所在目录", Property="ParentID")]
    [DFClass]
    [LogicName("电子表单目录")]
    public class SheetFolder : TreeBaseInfo
    {
        private string mParentName;

        [ReferenceTo(typeof(SheetFolder), "Name")]
        [Join("ParentID", "ID")]
        public string ParentName
        {
            get
            {
                return mParentName;
            }
            set
            {
                mParentName = value;
            }
        }

        #region 树型

        [Forks.EnterpriseServices.DomainObjects2.NonDmoProperty]
        public string ParentTreeName
        {
            get
            {
                // Depth - 1 selects the parent's level for the prefix; a folder at depth 1 gets
                // the prefix for depth 0.
                return TreeUtil.GetTreePrefix(Depth - 1) + ParentName;
            }
        }

        #endregion
    }

    /// <summary>
    /// 电子表单目录权限
    /// </summary>
    public class SheetFolderRole
    {
        /// <summary>
        /// Each flag is independent and false by default. Parse sets one flag for each bit present
        /// in an entry.
        /// </summary>
        private bool mCanAccess;
        private bool mCanNew;
        private bool mCanEdit;
        private bool mCanDelete;
        private bool mCanCheck;
        private bool mCanUnCheck;
        private bool mCanLock;
        private bool mCanUnLock;
        private bool mCanQuery;

        /// <summary>
        /// Null or empty input returns an empty dictionary, not null. Each entry yields one role
        /// object, and bits above 256 are ignored. For example, '3:5' gives folder 3 with CanAccess
        /// (1) and CanEdit (4).
        /// </summary>
        public static Dictionary<long, SheetFolderRole> Parse(string roles)
        {
            if (string.IsNullOrEmpty(roles))
                return new Dictionary<long, SheetFolderRole>();

            var folders = roles.Split('|');
            var dic = new Dictionary<long, SheetFolderRole>();
            foreach (var folderGroup in folders)
            {
                var role = new SheetFolderRole();
                var parts = folderGroup.Split(':');
                // An entry without ':' or with non-numeric parts throws from the index or the
                // parse, and so does an empty entry from a leading or trailing '|'. A folder ID
                // repeated in the string throws from Dictionary.Add, so one bad entry rejects the
                // whole string.
                long folderID = long.Parse(parts[0]);
                int roleValue = int.Parse(parts[1]);

                if ((roleValue & 1) > 0)
                    role.CanAccess = true;
                if ((roleValue & 2) > 0)
                    role.CanNew = true;
                if ((roleValue & 4) > 0)
                    role.CanEdit = true;
                if ((roleValue & 8) > 0)
                    role.CanDelete = true;
                if ((roleValue & 16) > 0)
                    role.CanCheck = true;
                if ((roleValue & 32) > 0)
                    role.CanUnCheck = true;
                if ((roleValue & 64) > 0)
                    role.CanLock = true;
                if ((roleValue & 128) > 0)
                    role.CanUnLock = true;
                if ((roleValue & 256) > 0)
                    role.CanQuery = true;
                dic.Add(folderID, role);
            }
            return dic;
        }

        /// <summary>
        /// Writes the entries in the dictionary's enumeration order, joined by '|' with none
        /// leading or trailing. An empty dictionary gives an empty string, which Parse reads back
        /// as an empty dictionary.
        /// </summary>
        public static string Format(Dictionary<long, SheetFolderRole> d)
        {
            var result = new System.Text.StringBuilder();
            bool first = true;
            foreach (long key in d.Keys)
            {
                if (first)
                    first = false;
                else
                    result.Append("|");
                var role = d[key];
                result.Append(key);
                result.Append(":");
                // Adds up the same flag values that Parse tests, so Parse(Format(d)) gives the
                // same flags per folder. For example, CanAccess plus CanQuery on folder 3 writes
                // '3:257'.
                result.Append((role.CanAccess ? 1 : 0) +
                    (role.CanNew ? 2 : 0) +
                    (role.CanEdit ? 4 : 0) +
                    (role.CanDelete ? 8 : 0) +
                    (role.CanCheck ? 16 : 0) +
                    (role.CanUnCheck ? 32 : 0) +
                    (role.CanLock ? 64 : 0) +
                    (role.CanUnLock ? 128 : 0) +
                    (role.CanQuery ? 256 : 0)
                    );
            }
            return result.ToString();
        }

        public bool CanAccess
        {
            get { return mCanAccess; }
            set { mCanAccess = value; }
        }
        public bool CanNew
        {
            get { return mCanNew; }
            set { mCanNew = value; }
        }
        public bool CanEdit
        {
            get { return mCanEdit; }
            set { mCanEdit = value; }
        }
        public bool CanDelete
        {
            get { return mCanDelete; }
            set { mCanDelete = value; }
        }
        public bool CanCheck
        {
            get { return mCanCheck; }
            set { mCanCheck = value; }
        }
        public bool CanUnCheck
        {
            get { return mCanUnCheck; }
            set { mCanUnCheck = value; }
        }
        public bool CanLock
        {
            get { return mCanLock; }
            set { mCanLock = value; }
        }
        public bool CanUnLock
        {
            get { return mCanUnLock; }
            set { mCanUnLock = value; }
        }
        public bool CanQuery
        {
            get { return mCanQuery; }
            set { mCanQuery = value; }
        }
    }

    [Serializable]
    [MapToTable("SheetTemplate")]
    [DFClass]
    [LogicName("电子表单模板")]
    public class SheetTemplate : BaseInfo
    {
        /// <summary>
        /// Backing field for Text, stored as NText through the attribute on the property.
        /// </summary>
        private string mText;
        [LogicName("内容")]
        [DbColumn(DbType = System.Data.SqlDbType.NText)]
        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }
    }
}
