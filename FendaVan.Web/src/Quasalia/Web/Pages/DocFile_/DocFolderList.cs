/*
 * Document folder list page: adds a computed tree-name column, a set of query filters, and tree
 * ordering of the results. GetQueryDom turns the parent folder picker's displayed tree name into
 * the GetParentID parameter and selects Depth for the computed column. It also replaces the base
 * sort with the tree order.
 */
using QUASALIA.BaseFunctions.BO;
using FendaVan.WebControls2;
using FendaVan.Web.Pages;
using QUASALIA.BaseFunctions.BL;
using FendaVan.Web.Pages.Utils;
using System.Web.UI.WebControls;
using System.Web.UI;
using System;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace Quasalia.Web.Pages.DocFile_
{
    /// <summary>
    /// 文档目录浏览页面
    /// </summary>
    public class DocFolderList : BaseInfoListPage<DocFolder, IDocFolderBL>
    {
        protected override void CreateDFBrowseGridColumns(DFBrowseGrid grid)
        {
            // Indents the name by the row's Depth using TreeUtil.GetTreePrefix; this needs the
            // Depth column that GetQueryDom adds.
            grid.Columns.Add(new DFComputeBrowseGridColumn("树形名称", (sender, e) =>
            {
                e.Result = FendaVan.WPFFrameworks.Utils.TreeUtil.GetTreePrefix(Convert.ToInt32(e.Row["Depth"])) + e.Row["Name"];
            }));

            // The computed column is added before the base columns, so it comes first.
            base.CreateDFBrowseGridColumns(grid);
        }

        protected override DQueryDom GetQueryDom()
        {
            // Reads selectDocFolder, so AddQueryControls must already have run; the parent value
            // is derived from the displayed tree name, not a raw ID.
            mQueryContainer.Parameters["GetParentID"] = FendaVan.WPFFrameworks.Utils.TreeUtil.GetPropertyByTreeName(selectDocFolder.DisplayValue);
            var dom = base.GetQueryDom();
            dom.Columns.Add(DQSelectColumn.Field("Depth"));
            //文档目录比较明确需要自定义排序 - 文档号2.1.2 - 2012-5-4
            dom.OrderBy.Expressions.Clear();
            FendaVan.WPFFrameworks.Utils.TreeUtil.AddTreeOrderBy(dom.OrderBy);
            return dom;
        }

        private DFChoiceBox selectDocFolder;
        protected override void AddQueryControls(VLayoutPanel vPanel)
        {
            #region
            // j is the row index: each label goes in row j, and ++j advances to the next row for
            // the following pair.
            TableLayoutPanel table = new TableLayoutPanel(2, 6);
            vPanel.Add(table);
            int j = 0;
            table.Add(0, 1, j, j + 1, new DFLabel(mDFInfo.Fields["Name"], 4));
            table.Add(1, 2, j, ++j, mQueryContainer.Add(new DFTextBox( mDFInfo.Fields["Name"]), "Name"));

            table.Add(0, 1, j, j + 1, new SimpleLabel("启用",4));
            table.Add(1, 2, j, ++j,mQueryContainer.Add(mDFInfo.Fields["Available"].DFBoolComboBox(), "Available"));

            table.Add(0, 1, j, j + 1, new SimpleLabel("锁定", 4));
            table.Add(1, 2, j, ++j,mQueryContainer.Add(mDFInfo.Fields["IsLocked"].DFBoolComboBox(), "IsLocked"));

            table.Add(0, 1, j, j + 1, new LiteralControl("所属部门"));
            // Filters on ParentID and is stored in selectDocFolder so GetQueryDom can read its
            // display value.
            selectDocFolder = table.Add(1, 2, j, ++j, mQueryContainer.Add(mDFInfo.Fields["ID"].DFChoiceBox("授权部门全部", true), "ParentID"));

            table.Add(0, 1, j, j + 1, new DFLabel(mDFInfo.Fields["Remark"],4));
            table.Add(1, 2, j, ++j,mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["Remark"]), "Remark"));
            #endregion
        }



    }
}
