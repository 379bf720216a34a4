/*
 * Lists the bills of one sheet folder, given by the ID query parameter. InitForm loads the folder
 * and the user's role, refuses missing folders or users without access, adds a New button only
 * when the role allows it, and builds a browse grid whose rows open SheetBillEdit. On the first
 * request OnLoad queries the bills of that folder and binds the grid, using mSheetFolder and grid
 * that InitForm set up.
 */
namespace FendaVan.Web.Pages.Sheet_.SheetBill_
{
    using QUASALIA.BaseFunctions.BL;
    using QUASALIA.BaseFunctions.BO;
    using Forks.EnterpriseServices.BusinessInterfaces;
    using Forks.EnterpriseServices.DomainObjects2;
    using Forks.EnterpriseServices.DomainObjects2.DQuery;
    using System;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using FendaVan.Web.Pages.DFDataTableEditors;
    using FendaVan.WebControls2;
    using FendaVan.WPFFrameworks;

    internal class SheetBillList : AppBasePage
    {
        private DFBrowseGrid grid;
        private SheetFolder mSheetFolder;

        protected override void InitForm(HtmlForm form)
        {
            ISheetFolderBL bl = BIFactory.Create<ISheetFolderBL>();
            // A missing or non-numeric ID makes long.Parse throw before any lookup.
            long id = long.Parse(Request.QueryString["ID"]);
            this.mSheetFolder = bl.Load(id);
            if (this.mSheetFolder == null)
            {
                throw new Exception("您所访问的电子表单目录已不存在");
            }
            SheetFolderRole role = bl.GetRole(id);
            if (!role.CanAccess)
            {
                throw new Exception("您没有权限访问此电子表单目录");
            }
            VLayoutPanel vPanel = new VLayoutPanel();
            form.Controls.Add(vPanel);
            if (role.CanNew)
            {
                TSButton btnNew = new TSButton("新增");
                string url = "SheetBillEdit.aspx?SheetFolder_ID=" + id.ToString();
                // Opens the edit page full-screen in the browser; uid is the current timestamp, so
                // each opened URL differs.
                btnNew.OnClientClick = "OpenFullScreen('" + url + "&uid=' + new Date().valueOf());";
                // The client script does not cancel the postback, so this server click follows and
                // rebinds the grid, picking up bills saved in the other window.
                btnNew.Click += delegate
                {
                    grid.DataBind();
                };
                vPanel.Add(btnNew, new VLayoutOption(HorizontalAlign.Left));
            }
            grid = new DFBrowseGrid(new DFDataTableEditor());
            grid.Width = Unit.Percentage(100);
            vPanel.Add(grid);
            grid.DetailPage = "SheetBillEdit.aspx";
            grid.Columns.Add(new DFBrowseGridColumn("ID"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateUser_Name"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateDate"));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack)
            {
                DQueryDom query = new DQueryDom(new JoinAlias(typeof(SheetBill)));
                // Restricts the grid to bills of this folder.
                query.Where.Conditions.Add(DQCondition.EQ("SheetFolder_ID", mSheetFolder.ID));
                query.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID", true));
                grid.Query = query;
                grid.DataBind();
            }
        }
    }
}
