/*
 * List page for sheet folders that shows them as a tree. The grid gets a computed column that
 * indents each name by its depth. The query fetches the Depth field and replaces the default
 * ordering with the tree ordering. The parent-folder choice box built in AddQueryControls is read
 * back when the query is assembled.
 */
using QUASALIA.BaseFunctions.BL;
using QUASALIA.BaseFunctions.BO;
using System;
using System.Linq;
using FendaVan.Web.Pages;
using FendaVan.Web.Pages.Utils;
using FendaVan.WebControls2;
using FendaVan.WPFFrameworks.Utils;
using System.Web.UI;

namespace Quasalia.Web.Pages.Sheet_.SheetFolder_
{
    public class SheetFolderList : BaseInfoListPage<SheetFolder, ISheetFolderBL>
    {
        private DFChoiceBox selectSheetFolder;

        protected override void CreateDFBrowseGridColumns(DFBrowseGrid grid)
        {
            // Builds the indented name from the row's Depth and Name. For example, a row with
            // Depth 2 shows TreeUtil.GetTreePrefix(2) followed by the name. It needs the Depth
            // column that GetQueryDom adds.
            grid.Columns.Add(new DFComputeBrowseGridColumn("树形名称",
                (sender, e) =>
                {
                    e.Result = TreeUtil.GetTreePrefix(Convert.ToInt32(e.Row["Depth"])) + e.Row["Name"];
                })
                );
            base.CreateDFBrowseGridColumns(grid);
        }

        /// <summary>
        /// The parent filter is set before base.GetQueryDom runs, and the ordering is changed only
        /// after the base query exists.
        /// </summary>
        protected override Forks.EnterpriseServices.DomainObjects2.DQuery.DQueryDom GetQueryDom()
        {
            #region -树形查询条件-

            //TreeUtil().GetPropertyByTreeName是选择查询界面的选择框中的值（因为该选择框显示的是comboBoxName，但SheetFolder类中没有该属性，所以利用TreeUtil的GetPropertyByTreeName，通过comboBoxName来得到要查询的或者选择的值GetParentID）
            mQueryContainer.Parameters["GetParentID"] =
                TreeUtil.GetPropertyByTreeName(selectSheetFolder.DisplayValue);

            #endregion

            // This relies on selectSheetFolder having been created by AddQueryControls before the
            // query is built.
            var dom = base.GetQueryDom();

            #region -查询所选部门以下所有部门-

            // Without this column, e.Row["Depth"] in the computed grid column would have no value
            // to read.
            dom.Columns.Add(Forks.EnterpriseServices.DomainObjects2.DQuery.DQSelectColumn.Field("Depth"));

            #endregion

            #region -树形排序-

            //清除BaseInfo中默认的根据codename的排序表达式
            dom.OrderBy.Expressions.Clear();
            //根据树形排序
            TreeUtil.AddTreeOrderBy(dom.OrderBy);

            #endregion

            return dom;
        }

        /// <summary>
        /// Builds a two-column query form with a label in column 0 and an input in column 1, one
        /// row per filter, and keeps the parent choice box in selectSheetFolder for GetQueryDom.
        /// </summary>
        protected override void AddQueryControls(FendaVan.WebControls2.VLayoutPanel vPanel)
        {
            var layoutPanel = new TableLayoutPanel(2, 6);
            vPanel.Add(layoutPanel);
            {
                int rowStart = 0;

                #region -名称-

                layoutPanel.Add(0, 1, rowStart, rowStart + 1, new DFLabel(mDFInfo.Fields["Name"], 4));
                layoutPanel.Add(1, 2, rowStart, ++rowStart, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["Name"]), "Name"));

                #endregion

                #region -启用-

                layoutPanel.Add(0, 1, rowStart, rowStart + 1, new SimpleLabel("启用", 4));
                layoutPanel.Add(1, 2, rowStart, ++rowStart,
                    mQueryContainer.Add(QueryCreator.DFBoolComboBox(mDFInfo.Fields["Available"]), "Available"));

                #endregion

                #region -锁定-

                layoutPanel.Add(0, 1, rowStart, rowStart + 1, new SimpleLabel("锁定", 4));
                layoutPanel.Add(1, 2, rowStart, ++rowStart,
                    mQueryContainer.Add(QueryCreator.DFBoolComboBox(mDFInfo.Fields["IsLocked"]), "IsLocked"));

                #endregion

                #region -所属部门-

                layoutPanel.Add(0, 1, rowStart, rowStart + 1, new LiteralControl("所属部门"));
                // Registered in the query container under "ParentID" and over the ID field.
                // GetQueryDom reads its DisplayValue to set the GetParentID parameter.
                selectSheetFolder = layoutPanel.Add(1, 2, rowStart, ++rowStart,
                    mQueryContainer.Add(QueryCreator.DFChoiceBox(mDFInfo.Fields["ID"], "授权部门全部", true), "ParentID"));

                #endregion

                #region -备注-

                layoutPanel.Add(0, 1, rowStart, rowStart + 1, new DFLabel(mDFInfo.Fields["Remark"], 4));
                layoutPanel.Add(1, 2, rowStart, ++rowStart, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["Remark"]), "Remark"));

                #endregion
            }
        }
    }
}
