/*
 * Represents a folder in a tree of document folders. Per-user and per-group permission rows are
 * attached one-to-many by DocFolder_ID. Both collections start empty, and their Add throws when
 * the same user or group is added twice. ParentName comes from a join on ParentID, and
 * ParentTreeName builds a display string from the depth and that name.
 */
using System;

using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WPFFrameworks.Utils;

namespace QUASALIA.BaseFunctions.BO
{
    [Serializable]
    [DFClass]
    [LogicName("文档目录")]
    [DFCPrompt("所属目录", Property="ParentID")]
    [MapToTable("DocFolder")]
    public class DocFolder : TreeBaseInfo
    {
        /// <summary>
        /// 权限
        /// </summary>
        private DocFolderRole_Users mUserRoles = new DocFolderRole_Users();
        [OneToMany(typeof(DocFolderRole_User))]
        [Join("ID", "DocFolder_ID")]
        public DocFolderRole_Users UserRoles
        {
            get { return mUserRoles; }
            set { mUserRoles = value; }
        }

        private DocFolderRole_Groups mGroupRoles = new DocFolderRole_Groups();
        [OneToMany(typeof(DocFolderRole_Group))]
        [Join("ID", "DocFolder_ID")]
        public DocFolderRole_Groups GroupRoles
        {
            get { return mGroupRoles; }
            set { mGroupRoles = value; }
        }

        private string mParentName;
        [Join("ParentID", "ID")]
        [ReferenceTo(typeof(DocFolder),"Name")]
        [DFPrompt("所属目录")]
        public string ParentName
        {
            get { return mParentName; }
            set { mParentName = value; }
        }

        [DFPrompt("所属目录树形名称")]
        [NonDmoProperty]
        public string ParentTreeName
        {
            get
            { 
                // Uses Depth - 1 because the parent sits one level above this folder; a folder at
                // depth 3 gets the prefix for depth 2 in front of its parent's name.
                return TreeUtil.GetTreePrefix(this.Depth - 1) + ParentName;
            }
        }
    }
}
