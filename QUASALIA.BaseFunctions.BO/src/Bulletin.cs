/*
 * Defines a bulletin bill stored in table Frameworks_Bulletin, with a required subject and a
 * required NText body. It can be tied to an organization through Organization_ID, and that
 * organization's name and depth are declared as joined columns. Organization_TreeName combines the
 * two in memory and is not stored.
 */
using System;
using Forks.EnterpriseServices;
using FendaVan.WPFFrameworks;
using FendaVan.WPFFrameworks.Utils;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataForm;

namespace QUASALIA.BaseFunctions.BO
{
    [Serializable]
    [DFClass]
    [MapToTable("Frameworks_Bulletin")]
    [DFCPrompt("发布人", Property="CreateUser_Name")]
    [LogicName("公告")]
    public class Bulletin : Bill
    {
        [LogicName("标题")]
        [DFNotEmpty]
        public string Subject { get; set; }
        [LogicName("正文")]
        [DFNotEmpty]
        [DbColumn(DbType = System.Data.SqlDbType.NText)]
        public string Content { get; set; }

        [LogicName("权限树")]
        public long? Organization_ID { get; set; }

        [Join("Organization_ID", "ID")]
        [ReferenceTo(typeof(FendaVan.WPFFrameworks.Organization), "Name")]
        public string Organization_Name { get; set; }

        [Join("Organization_ID", "ID")]
        [ReferenceTo(typeof(FendaVan.WPFFrameworks.Organization), "Depth")]
        public int? Organization_Depth { get; set; }

        [NonDmoProperty]
        public string Organization_TreeName
        {
            // Organization_Depth is null when no organization is joined, and whatever
            // GetTreePrefix returns for it is put before the name.
            get { return TreeUtil.GetTreePrefix(Organization_Depth) + Organization_Name; }
        }
    }
}
