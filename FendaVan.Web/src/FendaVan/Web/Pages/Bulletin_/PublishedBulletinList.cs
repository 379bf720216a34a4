/*
 * Lists the approved bulletins on a page of their own, for users with the bulletin access role.
 * InitForm checks the role, then builds a heading and a browse grid with four columns that links
 * to BulletinView.aspx. OnLoad runs on the first request only: it builds the query, applies the
 * organization restriction, attaches the query to the grid and binds it, so InitForm must already
 * have created the grid.
 */
using System;
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.Web.Pages;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using System.Web.UI;
using FendaVan.WebControls2;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FendaVan.WebPluginFramework;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.SqlDoms;
using FendaVan.WPFFrameworks;
using FendaVan.Web.Pages.Utils;
using FendaVan.WebPluginFramework.Security;

namespace FendaVan.Web.Pages.Bulletin_
{
    class PublishedBulletinList : AppBasePage
    {
        /// <summary>
        /// Static, so a single BL instance is shared by every request to this page.
        /// </summary>
        private static IBulletinBL bl = BIFactory.Create<IBulletinBL>();

        private DFBrowseGrid grid;

        protected override void InitForm(System.Web.UI.HtmlControls.HtmlForm form)
        {
            // A user without the role gets an AppSecurityException before any control is built.
            if(!User.IsInRole("BaseFunctions.公告.访问"))
            {
                throw new AppSecurityException();
            }
			VLayoutPanel vPanel = new VLayoutPanel();
            form.Controls.Add(vPanel);
            vPanel.Add(new LiteralControl("<h1>公告发布</h1>"));
            this.grid = new DFBrowseGrid(bl);
            grid.Width = Unit.Percentage(100);
            grid.DetailPage = "BulletinView.aspx";

            this.grid.Columns.Add(new DFBrowseGridColumn("Subject"));
            this.grid.Columns.Add(new DFBrowseGridColumn("CreateUser_Name"));
            this.grid.Columns.Add(new DFBrowseGridColumn("CheckDate"));
            this.grid.Columns.Add(new DFBrowseGridColumn("CreateDate"));

            vPanel.Add(this.grid);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The query is built and bound on the first load only; a postback does not query again
            // here.
            if (!IsPostBack)
            {
                #region //生成带权限的动态查询
                DQueryDom dom = new DQueryDom(new JoinAlias(typeof(Bulletin)));
                dom.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID", true));

                // ID is selected although no grid column shows it.
                dom.Columns.Add(DQSelectColumn.Field("ID"));
                dom.Columns.Add(DQSelectColumn.Field("Subject"));
                dom.Columns.Add(DQSelectColumn.Field("CreateUser_Name"));
                dom.Columns.Add(DQSelectColumn.Field("CheckDate"));
                dom.Columns.Add(DQSelectColumn.Field("CreateDate"));

                // Keeps only rows whose BillState equals the 已审核 value of 单据状态.
                dom.Where.Conditions.Add(DQCondition.EQ("BillState", FendaVan.WPFFrameworks.NameValueTemplate.单据状态.已审核));
                // Restricts the rows by Organization_ID through AuthorizeUtil, using the same call
                // as the center part and BulletinList.
                AuthorizeUtil.AddOrganizationAuthorising(dom, "Organization_ID");
                grid.Query = dom;
                grid.DataBind();
                #endregion
            }
        }
    }
}
