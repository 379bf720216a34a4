/*
 * List page for custom bill definitions. It shows a grid of each definition's name, creation date,
 * enabled and locked flags and remark, and its rows open the definition edit page. A query panel
 * filters on name, enabled, locked and remark.
 */
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using FendaVan.WPFFrameworks;
using FendaVan.Web.Pages;
using FendaVan.Web.Pages.Utils;
using FendaVan.WebControls2;

namespace Quasalia.Web.Pages.CustomBills
{
    /// <summary>
    /// 自定义单列表.
    /// </summary>
    public class CustomBillDefineList : ListPage<CustomBillDefine, ICustomBillDefineBL>
    {
        /// <summary>
        /// 创建列.
        /// </summary>
        protected override void CreateDFBrowseGridColumns(DFBrowseGrid grid)
        {
            grid.Columns.Add(new DFBrowseGridColumn("Name"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateDate"));
            grid.Columns.Add(new DFBrowseGridColumn("Available"));
            grid.Columns.Add(new DFBrowseGridColumn("IsLocked"));
            // Grid rows open CustomBillDefineEdit.aspx as their detail page.
            grid.DetailPage = "CustomBillDefineEdit.aspx";
            grid.Columns.Add(new DFBrowseGridColumn("Remark"));
        }

        /// <summary>
        /// 创建查询控件.
        /// </summary>
        /// <param name="vPanel"></param>
        protected override void AddQueryControls(VLayoutPanel vPanel)
        {
            // Two columns by six rows, with labels in column 0 and inputs in column 1. Only rows 1
            // to 4 are filled, so the first and last rows stay empty.
            TableLayoutPanel tableLayout = new TableLayoutPanel(2, 6);
            vPanel.Add(tableLayout);
            tableLayout.Add(0, 1, 1, 2, new DFLabel(mDFInfo.Fields["Name"],4));
            // Each input is registered in mQueryContainer under the name of the field it filters.
            tableLayout.Add(1, 2, 1, 2, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["Name"]), "Name"));
            tableLayout.Add(0, 1, 2, 3, new SimpleLabel("启用", 4));
            // The enabled and locked filters use boolean combo boxes built from the field info.
            tableLayout.Add(1, 2, 2, 3, mQueryContainer.Add(QueryCreator.DFBoolComboBox(mDFInfo.Fields["Available"]), "Available"));
            tableLayout.Add(0, 1, 3, 4, new SimpleLabel("锁定", 4));
            tableLayout.Add(1, 2, 3, 4, mQueryContainer.Add(QueryCreator.DFBoolComboBox(mDFInfo.Fields["IsLocked"]), "IsLocked"));
            tableLayout.Add(0, 1, 4, 5, new DFLabel(mDFInfo.Fields["Remark"],4));
            tableLayout.Add(1, 2, 4, 5, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["Remark"]), "Remark"));
        }
    }
}
