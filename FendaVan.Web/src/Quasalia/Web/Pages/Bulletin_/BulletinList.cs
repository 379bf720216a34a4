/*
 * The bulletin management list, built on the generic bill list page. It picks the grid columns and
 * the detail-page link, and lays out five query inputs in a two-column table bound to
 * mQueryContainer. The labels column is left out, and the query supplied by the base class gets an
 * Organization_ID restriction. Grid rows open the edit page rather than the read-only view.
 */
using QUASALIA.BaseFunctions.BL;
using QUASALIA.BaseFunctions.BO;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DataForm;
using FendaVan.Web.Pages;
using FendaVan.WebControls2;
using FendaVan.WebPluginFramework.Controls;
using FendaVan.WebPluginFramework.Security;
using FendaVan.WPFFrameworks;
using Forks.Utils.TypeConverter;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.SqlDoms;
using FendaVan.Web.Pages.Utils;

namespace Quasalia.Web.Pages.Bulletin_
{
    class BulletinList : BillListPage<Bulletin, IBulletinBL>
    {
        protected override void CreateDFBrowseGridColumns(DFBrowseGrid grid)
        {
            grid.GridLayout = GridLayout.AutomaticTwoColumns;

            #region //添加在浏览表格中的查询控件
            AddDFBrowseGridColumn(grid, "ID");
            AddDFBrowseGridColumn(grid, "Subject");
            AddDFBrowseGridColumn(grid, "BillState");
            AddDFBrowseGridColumn(grid, "CreateDate");
            AddDFBrowseGridColumn(grid, "CreateUser_Name");
            #endregion
            // The detail page is built from mDFInfo.Name plus "Edit.aspx". For example, a name of
            // "Bulletin" gives BulletinEdit.aspx.
            grid.DetailPage = mDFInfo.Name + "Edit.aspx";
        }
        protected override void AddQueryControls(FendaVan.WebControls2.VLayoutPanel vPanel)
        {
            #region //控件初始化
            int j = 0;

            #region //加入的控件
            // Rows 0 to 4 are filled by the five blocks below. Each block places its label at row
            // j and its input at ++j, so every pair shares a row.
            TableLayoutPanel table = new TableLayoutPanel(2, 6);
            vPanel.Add(table);
            #region //添加begin_NAME控件
            {
                table.Add(0, 1, j, j + 1, new DFLabel(mDFInfo.Fields["ID"], 4));
                table.Add(1, 2, j, ++j, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["ID"]), "ID"));
            }
            #endregion
            #region //添加begin_NAME控件
            {
                table.Add(0, 1, j, j + 1, new DFLabel(mDFInfo.Fields["BillState"], 4));
                table.Add(1, 2, j, ++j, mQueryContainer.Add(QueryCreator.一般单据状态(mDFInfo.Fields["BillState"]), "BillState"));
            }
            #endregion
            #region //添加begin_NAME控件
            {
                table.Add(0, 1, j, j + 1, new DFLabel(mDFInfo.Fields["Subject"], 4));
                table.Add(1, 2, j, ++j, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["Subject"]), "Subject"));
            }
			#endregion
			#region //添加begin_NAME控件
			{
				table.Add(0, 1, j, j + 1, new DFLabel(mDFInfo.Fields["CreateUser_Name"], 4));
                table.Add(1, 2, j, ++j, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["CreateUser_Name"]), "CreateUser_Name"));
            }
			#endregion
			#region //添加begin_NAME控件
			{
				// CheckUser_Name can be searched although it is not one of the grid columns.
				table.Add(0, 1, j, j + 1, new DFLabel(mDFInfo.Fields["CheckUser_Name"], 4));
				table.Add(1, 2, j, ++j, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["CheckUser_Name"]), "CheckUser_Name"));
			}
            #endregion
            #endregion
            #endregion
        }

        /// <summary>
        /// The empty override means no labels column is added to the grid.
        /// </summary>
        protected override void AddLabelsColumnToBrowseGrid(DFBrowseGrid grid)
        {
        }

		protected override Forks.EnterpriseServices.DomainObjects2.DQuery.DQueryDom GetQueryDom()
		{
			// The base query is taken as it is, and only the organization condition on
			// Organization_ID is added before it is returned to the base page.
			DQueryDom dom = base.GetQueryDom();
			AuthorizeUtil.AddOrganizationAuthorising(dom, "Organization_ID");
			return dom;
		}
    }
}
