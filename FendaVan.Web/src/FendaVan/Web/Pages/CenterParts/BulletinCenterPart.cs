/*
 * A dashboard part that lists the latest approved bulletins and shows publish counts.
 * CreateControl builds the grid and the count text and stores them in fields. DataBind then fills
 * the grid and formats the counts into that text, so CreateControl must run first. Both methods
 * check the same role: without it, CreateControl returns an empty literal and DataBind returns
 * before touching the fields, which are null in that case.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Forks.Utils.TypeConverter;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.BusinessInterfaces;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using FendaVan.WebControls2;
using Forks.EnterpriseServices.DomainObjects2;
using System.Data;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.SqlDoms;
using FendaVan.WPFFrameworks;
using FendaVan.Web.Pages.Utils;

namespace FendaVan.Web.Pages.CenterParts
{
    public class BulletinCenterPart : ICenterPart
    {
		/// <summary>
		/// Static and read-only, so every instance of the part shares one BL.
		/// </summary>
		private static readonly IBulletinBL bl = BIFactory.Create<IBulletinBL>();

        private DFBrowseGrid grid;
        private LiteralControl bulletinInfo;

        public System.Web.UI.Control CreateControl()
        {
            if (!HttpContext.Current.User.IsInRole("BaseFunctions.公告.访问"))
            {
                // An empty literal, so the part renders nothing for this user.
                return new LiteralControl();
            }
            VLayoutPanel vPanel = new VLayoutPanel();
            vPanel.Add(new LiteralControl("<h2>最近公告</h2>"));
            grid = new DFBrowseGrid(bl);
            grid.DetailPage = "Bulletin_/BulletinView.aspx";
            grid.Width = Unit.Percentage(100);
            grid.Query = GetQueryDom();
            grid.GridLayout = GridLayout.AutomaticTwoColumns;
            grid.AllowPaging = false;
            grid.Columns.Add(new DFBrowseGridAutoColumn());
            vPanel.Add(grid);
            // A format template with four placeholders that DataBind fills with today's,
            // yesterday's, this month's and the total counts.
            bulletinInfo = new LiteralControl("今日发布{0}条 昨日发布{1}条 本月发布{2}条 累计发布{3}条");
            vPanel.Add(bulletinInfo);
            return vPanel;
        }

        private static DQueryDom GetQueryDom()
        {
            DQueryDom dom = new DQueryDom(new JoinAlias(typeof(Bulletin)));
            // Returns at most 30 rows; paging is turned off below.
            dom.Range = SelectRange.Top(30);
            dom.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID", true));
            dom.Columns.Add(DQSelectColumn.Field("ID"));
            dom.Columns.Add(DQSelectColumn.Field("Subject"));
            dom.Columns.Add(DQSelectColumn.Field("CreateUser_Name"));
            dom.Columns.Add(DQSelectColumn.Field("CheckDate"));
            dom.Columns.Add(DQSelectColumn.Field("CreateDate"));

            // Uses the same approved-state and organization filter as PublishedBulletinList.
            dom.Where.Conditions.Add(DQCondition.EQ("BillState", FendaVan.WPFFrameworks.NameValueTemplate.单据状态.已审核));
            AuthorizeUtil.AddOrganizationAuthorising(dom, "Organization_ID");
            return dom;
        }

        public void DataBind()
        {
			// Must match the check in CreateControl; otherwise grid and bulletinInfo would be null
			// here.
			if (!HttpContext.Current.User.IsInRole("BaseFunctions.公告.访问"))
			{
				return;
			}
            grid.DataBind();
            #region //统计数据
            // Today is midnight of the current day. For example, on the 15th, yestoday is midnight
            // on the 14th and month is midnight on the 1st.
            DateTime today = DateTime.Today;
            DateTime yestoday = today.AddDays(-1);
            DateTime month = new DateTime(today.Year, today.Month, 1);
            using (IDmoSession session = Dmo.NewSession())
            {
                // A single count query is reused, and its conditions are cleared before each new
                // range. Unlike the grid query, the first three counts carry no BillState or
                // organization condition.
                DQueryDom dom = new DQueryDom(new JoinAlias(typeof(Bulletin)));
                dom.Columns.Add(DQSelectColumn.Count());
                dom.Where.Conditions.Add(DQCondition.GreaterThanOrEqual("CheckDate", today));
                object todayC = session.ExecuteScalar(dom);
                dom.Where.Conditions.Clear();
                // Yesterday covers the half-open range from yestoday up to, but not including,
                // today.
                dom.Where.Conditions.Add(DQCondition.LessThan("CheckDate", today));
                dom.Where.Conditions.Add(DQCondition.GreaterThanOrEqual("CheckDate", yestoday));
                object yestodayC = session.ExecuteScalar(dom);
                dom.Where.Conditions.Clear();
                // The month count starts on the 1st, so it includes today's and yesterday's
                // bulletins.
                dom.Where.Conditions.Add(DQCondition.GreaterThanOrEqual("CheckDate", month));
                object monthC = session.ExecuteScalar(dom);
                dom.Where.Conditions.Clear();
                // The total has no date bound and counts only rows whose BillState is approved.
                dom.Where.Conditions.Add(DQCondition.EQ("BillState", FendaVan.WPFFrameworks.NameValueTemplate.单据状态.已审核));
                object totalC = session.ExecuteScalar(dom);
                // The placeholders are replaced in the text itself. A second DataBind on the same
                // instance finds no placeholders left, so the text keeps the first counts.
                bulletinInfo.Text = string.Format(bulletinInfo.Text, todayC, yestodayC, monthC, totalC);
            }
            #endregion
        }

        public int Grade
        {
            get { return 1; }
        }
    }
}
