/*
 * Declares a named base-info record in table CustomBillDefine whose only added field is an NText
 * Html body; CustomBill refers to it through CustomBillDefine_ID and reads its Name.
 */
using System;

using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataForm;

namespace QUASALIA.BaseFunctions.BO
{
    [Serializable]
    [LogicName("自定义单类型")]
    [MapToTable("CustomBillDefine")]
    [DFClass]
    public class CustomBillDefine : BaseInfo
    {
        [LogicName("内容")]
        [DbColumn(DbType = System.Data.SqlDbType.NText)]
        public string Html { get; set; }
    }
}
