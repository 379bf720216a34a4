using System;

using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.Utils;
using Forks.EnterpriseServices.DataForm;

namespace QUASALIA.BaseFunctions.BO
{
    /// <summary>
    /// 自定义单,该单据类型可编辑html
    /// </summary>
    [Serializable]
    [DFClass]
    [MapToTable("CustomBill")]
    [LogicName("自定义单")]
    public class CustomBill : DeptBill
    {
        /// <summary>
        /// 自定义单类型ID
        /// </summary>
        [LogicName("自定义单类型")]
        [DFPrompt("类型")]
        public long CustomBillDefine_ID { get; set; }

        /// <summary>
        /// 自定义单类型名称
        /// </summary>
        [Join("CustomBillDefine_ID", "ID")]
        [ReferenceTo(typeof(CustomBillDefine), "Name")]
        [LogicName("类型名称")]
        [DFPrompt("类型")]
        public string CustomBillDefine_Name { get; set; }

        /// <summary>
        /// 编辑页面模板
        /// </summary>
        [DbColumn(DbType = System.Data.SqlDbType.NText)]
        public string EditHtml { get; set; }

        /// <summary>
        /// 查看页面模板
        /// </summary>
        [DbColumn(DbType = System.Data.SqlDbType.NText)]
        public string ResultHtml { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        [LogicName("日期")]
        public DateTime? Date { get; set; }
    }
}
