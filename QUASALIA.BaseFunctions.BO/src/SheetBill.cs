/*
 * Describes a form bill stored in SheetBill. It sits in a folder identified by SheetFolder_ID and
 * names a template through SheetTemplate_ID, with the template's name joined in. TemplateText is
 * held on the bill separately from the template row, next to the filled-in Result. Every property
 * reads and writes a plain private backing field.
 */
using System;

using FendaVan.WPFFrameworks;
using System.Data;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataForm;

namespace QUASALIA.BaseFunctions.BO
{
    [Serializable]
    [MapToTable("SheetBill")]
    [DFClass]
    [LogicName("电子表单")]
    public class SheetBill : Bill
    {
        private long mSheetFolder_ID;
        private long? mSheetTemplate_ID;
        private string mTemplateText;
        private string mSheetTemplate_Name;

        [DFPrompt("目录")]
        public long SheetFolder_ID
        {
            get{return mSheetFolder_ID;}
            set{mSheetFolder_ID = value;}
        }
        [DFNotEmpty]
        [LogicName("表单模板")]
        public long? SheetTemplate_ID
        {
            get{return mSheetTemplate_ID;}
            set{mSheetTemplate_ID = value;}
        }
        [LogicName("模板内容")]
        [DbColumn(DbType = SqlDbType.NText)]
        public string TemplateText
        {
            get{return mTemplateText;}
            set{mTemplateText = value;}
        }
        [DbColumn(DbType = SqlDbType.NText, DefaultValue="", AllowNull=false)]
        [LogicName("内容")]
        public string Result
        {
            get{return mResult;}
            set{mResult = value;}
        }

        [Join("SheetTemplate_ID", "ID")]
        [ReferenceTo(typeof(SheetTemplate),"Name")]
        [LogicName("表单模板")]
        public string SheetTemplate_Name
        {
            get {return mSheetTemplate_Name;}
            set {mSheetTemplate_Name = value;}
        }

        /// <summary>
        /// Starts as string.Empty so that a new object already matches the Result column, which is
        /// declared non-null with an empty default value.
        /// </summary>
        private string mResult = string.Empty;
    }
}
