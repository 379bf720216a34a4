/*
 * List page for custom bills. It shows a grid of ID, definition name, creation and modification
 * dates and creator, and its rows open the bill edit page. A query panel filters on ID, bill
 * state, locked flag, creator, bill date range, creation date range and remark.
 */
using System.Web.UI;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using FendaVan.Web.Pages;
using FendaVan.Web.Pages.Utils;
using FendaVan.WebControls2;

namespace Quasalia.Web.Pages.CustomBills
{
    /// <summary>
    /// 自定义单列表.
    /// </summary>
    public class CustomBillList : ListPage<CustomBill, ICustomBillBL>
    {
        /// <summary>
        /// 创建列.
        /// </summary>
        protected override void CreateDFBrowseGridColumns(DFBrowseGrid grid)
        {
            grid.Columns.Add(new DFBrowseGridColumn("ID"));
            grid.Columns.Add(new DFBrowseGridColumn("CustomBillDefine_Name"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateDate"));
            grid.Columns.Add(new DFBrowseGridColumn("ModifyDate"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateUser_Name"));
            // Grid rows open CustomBillEdit.aspx, the edit page for these bills.
            grid.DetailPage = "CustomBillEdit.aspx";
        }

        /// <summary>
        /// 创建查询控件.
        /// </summary>
        /// <param name="vPanel"></param>
        protected override void AddQueryControls(VLayoutPanel vPanel)
        {
            // Two columns by seven rows, with every row used: label in column 0, input in column
            // 1. The table is added to vPanel only after it has been filled.
            TableLayoutPanel tableLayout = new TableLayoutPanel(2, 7);
            tableLayout.Add(0, 1, 0, 1, new DFLabel(mDFInfo.Fields["ID"], 4));
            tableLayout.Add(1, 2, 0, 1, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["ID"]), "ID"));
            tableLayout.Add(0, 1, 1, 2,  new LiteralControl("单据状态"));
            tableLayout.Add(1, 2, 1, 2, mQueryContainer.Add(QueryCreator.一般单据状态(mDFInfo.Fields["BillState"]), "BillState"));
            tableLayout.Add(0, 1, 2, 3, new SimpleLabel("锁定", 4));
            tableLayout.Add(1, 2, 2, 3, mQueryContainer.Add(QueryCreator.DFBoolComboBox(mDFInfo.Fields["IsLocked"]), "IsLocked"));
            tableLayout.Add(0, 1, 3, 4, new SimpleLabel("创建人", 4));
            tableLayout.Add(1, 2, 3, 4, mQueryContainer.Add(QueryCreator.DFChoiceBox(mDFInfo.Fields["CreateUser_Name"], "操作员",false), "CreateUser_Name"));
            tableLayout.Add(0, 1, 4, 5, new SimpleLabel("单据日期", 4));
            // A date range is not added through mQueryContainer.Add. It gets the container itself
            // and two keys, MinDate and MaxDate, for its bounds.
            tableLayout.Add(1, 2, 4, 5, QueryCreator.DateRange(mDFInfo.Fields["Date"], mQueryContainer, "MinDate", "MaxDate"));
            tableLayout.Add(0, 1, 5, 6, new SimpleLabel("创建日期", 4));
            // The creation date works the same way under MinCreateDate and MaxCreateDate, so the
            // two ranges use different keys.
            tableLayout.Add(1, 2, 5, 6, QueryCreator.DateRange(mDFInfo.Fields["CreateDate"], mQueryContainer, "MinCreateDate", "MaxCreateDate"));
            tableLayout.Add(0, 1, 6, 7, new DFLabel(mDFInfo.Fields["Remark"],4));
            tableLayout.Add(1, 2, 6, 7, mQueryContainer.Add(QueryCreator.DFTextBox(mDFInfo.Fields["Remark"]), "Remark"));
            vPanel.Add(tableLayout);
        }
    }
}
