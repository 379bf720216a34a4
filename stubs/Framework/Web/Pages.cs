// Stand-in for the maker's page framework: the page bases (list, edit, view, print), the
// toolbar and its actions, and the rights each page asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FendaVan.Web.Pages.Actions;
using FendaVan.WebControls2;
using FendaVan.WebControls2.BillReports;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Controls;
using FendaVan.WebPluginFramework.Security;
using FendaVan.WPFFrameworks;
using FendaVan.WPFFrameworks.Utils;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace FendaVan.WebPluginFramework.Security
{
    public class AppSecurityException : Exception
    {
        public AppSecurityException() : base("安全错误:您没有访问此页面的权限") { }
    }
}

namespace FendaVan.WebPluginFramework.Pages
{
    /// <summary>A page without chrome: the subclass writes the response itself.</summary>
    public class SimplePage : Page { }

    /// <summary>
    /// A page built in code: the document, its form and title, then InitForm(form) at Init so that
    /// the controls take part in postbacks. An exception in a postback event shows its message.
    /// </summary>
    public class ServerPage : Page
    {
        internal readonly PageTitle mTitle = new PageTitle();

        protected virtual void InitForm(HtmlForm form) { }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var app = Request.ApplicationPath.TrimEnd('/');
            Controls.Add(new LiteralControl("<!DOCTYPE html><html><head><meta charset='utf-8'/><title>" + HttpUtility.HtmlEncode(Request.Path)
                + "</title><link rel='stylesheet' href='" + app + "/Site.css'/><script src='" + app + "/Site.js'></script></head><body>"));
            var form = new HtmlForm { ID = "form1" };
            Controls.Add(form);
            Controls.Add(new LiteralControl("</body></html>"));
            form.Controls.Add(mTitle);
            InitForm(form);
        }

        /// <summary>Writes no indentation, which would end up in the values of text areas.</summary>
        protected override HtmlTextWriter CreateHtmlTextWriter(TextWriter tw) { return new HtmlTextWriter(tw, ""); }

        protected override void RaisePostBackEvent(IPostBackEventHandler sourceControl, string eventArgument)
        {
            try
            {
                base.RaisePostBackEvent(sourceControl, eventArgument);
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                AspUtil.Alert(this, e.Message);
            }
        }
    }
}

namespace FendaVan.Web.Pages
{
    using FendaVan.WebPluginFramework.Pages;

    public abstract class AppBasePage : ServerPage
    {
        /// <summary>The signed-in user.</summary>
        protected WpfUser CurrentUser { get { return BLContext.User; } }
    }

    public interface IServerPage { }

    public interface IDmoEditPage
    {
        void GetFromUI();
        void AppToUI();
        bool CanSave { get; }
        bool CanDelete { get; }
        bool CanLock { get; }
        bool CanUnLock { get; }
        bool CanPrint { get; }
        void AfterSave();
        void AfterDelete();
    }

    /// <summary>What the actions need of an edit page besides IDmoEditPage.</summary>
    internal interface IDmoPage
    {
        object CurrentDmo { get; }
        bool IsNewDmo { get; }
    }

    public interface ICenterPart
    {
        Control CreateControl();
        void DataBind();
        int Grade { get; }
    }

    public interface IAction
    {
        string Text { get; }
        bool Enabled { get; }
        void Execute();
    }

    public class ButtonGroup
    {
        public List<IAction> Actions { get; } = new List<IAction>();
    }

    /// <summary>Opens the bill's report: its print page.</summary>
    public class BillReportSelectAction : SimpleServerAction
    {
        public BillReportSelectAction(string url, Func<bool> enabled) : base("报表", enabled, () => HttpContext.Current.Response.Redirect(url)) { }
    }

    /// <summary>Queries on top, a query button and a link to a new object, then the grid.</summary>
    public class ListPage<TDmo, TBL> : AppBasePage
    {
        protected DFInfo mDFInfo = new DFInfo(typeof(TDmo));
        protected DFContainer mQueryContainer;
        internal DFBrowseGrid mGrid;

        protected virtual bool ShowLabel { get { return true; } }

        protected override void InitForm(HtmlForm form)
        {
            mQueryContainer = new DFContainer(mDFInfo);
            if (ShowLabel)
                mTitle.Title = mDFInfo.LogicName;
            var vPanel = new VLayoutPanel();
            form.Controls.Add(vPanel);
            AddQueryControls(vPanel);
            var buttons = vPanel.Add(new HLayoutPanel());
            buttons.Add(new TSButton("查询")).Click += (s, e) => Bind();
            var newPage = mDFInfo.Name + (PageFactory.Exists(this, mDFInfo.Name + "New") ? "New" : "Edit");
            if (PageFactory.Exists(this, newPage))
                buttons.Add(new HyperLink { Text = "新建", NavigateUrl = newPage + ".aspx" });
            mGrid = vPanel.Add(new DFBrowseGrid(BIFactory.Create<TBL>()) { Width = Unit.Percentage(100) });
            CreateDFBrowseGridColumns(mGrid);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack)
                Bind();
        }

        void Bind()
        {
            mGrid.Query = GetQueryDom();
            mGrid.DataBind();
        }

        protected virtual void AddQueryControls(VLayoutPanel vPanel) { }

        protected virtual void CreateDFBrowseGridColumns(DFBrowseGrid grid) { }

        /// <summary>A query on the object with a condition for each filled query input.</summary>
        protected virtual DQueryDom GetQueryDom()
        {
            var dom = new DQueryDom(new JoinAlias(typeof(TDmo)));
            mQueryContainer.AddConditions(dom);
            return dom;
        }
    }

    public class BaseInfoListPage<TDmo, TBL> : ListPage<TDmo, TBL>
    {
        protected override void AddQueryControls(VLayoutPanel vPanel)
        {
            var table = vPanel.Add(new TableLayoutPanel(2, 1));
            table.Add(0, 1, 0, 1, new DFLabel(mDFInfo.Fields["Name"], 4));
            table.Add(1, 2, 0, 1, mQueryContainer.Add(new DFTextBox(mDFInfo.Fields["Name"]), "Name"));
        }

        protected override void CreateDFBrowseGridColumns(DFBrowseGrid grid)
        {
            foreach (var p in new[] { "Name", "Remark", "Available", "IsLocked" })
                grid.Columns.Add(new DFBrowseGridColumn(p));
            grid.DetailPage = mDFInfo.Name + "Edit.aspx";
        }

        /// <summary>Ordered by name; the GetParentID parameter (a node's name) keeps that node's descendants.</summary>
        protected override DQueryDom GetQueryDom()
        {
            var dom = base.GetQueryDom();
            dom.OrderBy.Expressions.Add(DQOrderByExpression.Create("Name"));
            if (mQueryContainer.Parameters.TryGetValue("GetParentID", out var parent) && parent != null)
            {
                var path = new DQueryDom(new JoinAlias(typeof(TDmo)));
                path.Columns.Add(DQSelectColumn.Field("TreePath"));
                path.Where.Conditions.Add(DQCondition.EQ("Name", parent));
                using (var s = Dmo.NewSession())
                    dom.Where.Conditions.Add(DQCondition.Like("TreePath", (s.ExecuteScalar(path) ?? "-") + "_%"));
            }
            return dom;
        }
    }

    public class BillListPage<TDmo, TBL> : ListPage<TDmo, TBL>
    {
        protected override void InitForm(HtmlForm form)
        {
            base.InitForm(form);
            AddLabelsColumnToBrowseGrid(mGrid);
        }

        protected override void CreateDFBrowseGridColumns(DFBrowseGrid grid)
        {
            foreach (var p in new[] { "ID", "BillState", "CreateDate", "CreateUser_Name" })
                AddDFBrowseGridColumn(grid, p);
            grid.DetailPage = mDFInfo.Name + "Edit.aspx";
        }

        protected void AddDFBrowseGridColumn(DFBrowseGrid grid, string property)
        {
            grid.Columns.Add(new DFBrowseGridColumn(property));
        }

        protected virtual void AddLabelsColumnToBrowseGrid(DFBrowseGrid grid) { }
    }

    /// <summary>
    /// Edits one object: a new one without ID, else the one of ?ID=. The rights to each action
    /// are the roles module.LogicName.action; the object stays in the view state between postbacks.
    /// </summary>
    public class BaseDmoEditPage<TDmo, TBL> : AppBasePage, IDmoEditPage, IDmoPage where TDmo : Entity, new()
    {
        protected DFInfo mDFInfo = new DFInfo(typeof(TDmo));
        protected DFContainer dFContainer;
        protected TBL mBL = BIFactory.Create<TBL>();
        TDmo mDmo, mMinDmo;
        readonly Dictionary<string, bool> mRoles = new Dictionary<string, bool>();

        IEntityBL<TDmo> EntityBL { get { return (IEntityBL<TDmo>)mBL; } }

        protected long DmoID { get; private set; }

        protected bool IsNew { get { return DmoID == 0; } }

        protected TDmo MinDmo
        {
            get { return mMinDmo ?? (mMinDmo = IsNew ? new TDmo() : EntityBL.LoadMinDmo(DmoID) ?? throw NotFound()); }
        }

        protected TDmo Dmo
        {
            get
            {
                if (mDmo == null)
                {
                    if (IsNew)
                        InitNewDmo(mDmo = new TDmo());
                    else
                        mDmo = EntityBL.Load(DmoID) ?? throw NotFound();
                }
                return mDmo;
            }
        }

        Exception NotFound() { return new Exception("您所访问的" + mDFInfo.LogicName + "已不存在"); }

        object IDmoPage.CurrentDmo { get { return Dmo; } }
        bool IDmoPage.IsNewDmo { get { return IsNew; } }

        protected virtual string Caption { get { return mDFInfo.LogicName + (IsNew ? "(新建)" : " No." + DmoID); } }

        protected virtual void MinDmoCreated() { }

        protected virtual void InitNewDmo(TDmo dmo) { }

        /// <summary>The user's role "module.LogicName.action", e.g. BaseFunctions.公告.审核.</summary>
        protected virtual bool CheckDefaultRole(string lastRoleName)
        {
            return CurrentUser != null && CurrentUser.IsInRole(mDFInfo.Role(lastRoleName));
        }

        protected bool Role(string action)
        {
            if (!mRoles.TryGetValue(action, out var r))
                mRoles[action] = r = CheckDefaultRole(action);
            return r;
        }

        public virtual bool JudgeCanSave { get { return IsNew || !MinDmo.IsLocked; } }
        public virtual bool JudgeCanDelete { get { return !IsNew && !MinDmo.IsLocked; } }
        public bool CanSave { get { return Role(IsNew ? "新建" : "编辑") && JudgeCanSave; } }
        public bool CanDelete { get { return !IsNew && Role("删除") && JudgeCanDelete; } }
        public bool CanLock { get { return !IsNew && !MinDmo.IsLocked && Role("锁定"); } }
        public bool CanUnLock { get { return !IsNew && MinDmo.IsLocked && Role("解锁"); } }
        public bool CanPrint { get { return !IsNew; } }

        public virtual void GetFromUI() { dFContainer.GetFromUI(Dmo); }

        public virtual void AppToUI() { dFContainer.AppToUI(Dmo); }

        public void AfterSave()
        {
            AspUtil.RedirectAndAlert(this, Path.GetFileName(Request.Path) + "?ID=" + Dmo.ID, "保存成功");
        }

        public void AfterDelete()
        {
            AspUtil.RedirectAndAlert(this, PageFactory.Exists(this, mDFInfo.Name + "List") ? mDFInfo.Name + "List.aspx" : Request.ApplicationPath.TrimEnd('/') + "/Default.aspx", "删除成功");
        }

        internal void Reload(string message) { AspUtil.ReloadAndAlert(this, message); }

        protected virtual ButtonGroup CreateButtonGroup()
        {
            var g = new ButtonGroup();
            g.Actions.Add(new NewAction(() => Role("新建")) { Url = Path.GetFileName(Request.Path) });
            g.Actions.Add(new SaveAction<TDmo>(EntityBL, this));
            g.Actions.Add(new DeleteAction<TDmo>(EntityBL, this));
            g.Actions.Add(new LockAction<TDmo>(EntityBL, this));
            g.Actions.Add(new UnLockAction<TDmo>(EntityBL, this));
            return g;
        }

        protected virtual void BuildBody(HtmlForm form) { }

        protected override void InitForm(HtmlForm form)
        {
            DmoID = long.TryParse(Request.QueryString["ID"], out var id) ? id : 0;
            dFContainer = new DFContainer(mDFInfo);
            var min = MinDmo;
            MinDmoCreated();
            mTitle.Title = Caption;
            var toolbar = new HLayoutPanel { CssClass = "toolbar" };
            form.Controls.Add(toolbar);
            // Every action keeps its button, so a stale page posts the button it showed; it is shown and runs only while allowed.
            foreach (var a in CreateButtonGroup().Actions)
            {
                var button = toolbar.Add(new TSButton(a.Text) { Visible = a.Enabled });
                button.Click += (s, e) => { if (button.Visible) a.Execute(); };
            }
            BuildBody(form);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack)
                AppToUI();
        }

        protected override object SaveViewState()
        {
            ViewState["Dmo"] = mDmo;
            return base.SaveViewState();
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            mDmo = (TDmo)ViewState["Dmo"] ?? mDmo;
        }
    }

    public class BaseInfoEditPage<TDmo, TBL> : BaseDmoEditPage<TDmo, TBL> where TDmo : Entity, new()
    {
        /// <summary>Name and remark.</summary>
        protected override void BuildBody(HtmlForm form)
        {
            var table = new TableLayoutPanel(2, 2);
            form.Controls.Add(table);
            table.Add(0, 1, 0, 1, dFContainer.CreateLabelFor("Name", 4));
            table.Add(1, 2, 0, 1, dFContainer.Add(new DFTextBox(), "Name"));
            table.Add(0, 1, 1, 2, dFContainer.CreateLabelFor("Remark", 4));
            table.Add(1, 2, 1, 2, dFContainer.Add(Utils.InputCreator.DFTextBoxFromRemark, "Remark"));
        }
    }

    /// <summary>A bill: its number and state, the body, a footer; check and uncheck, print.</summary>
    public class BillEditPage<TDmo, TBL> : BaseDmoEditPage<TDmo, TBL> where TDmo : Bill, new()
    {
        bool Checked { get { return !IsNew && MinDmo.BillState == NameValueTemplate.单据状态.已审核; } }

        public override bool JudgeCanSave { get { return base.JudgeCanSave && !Checked; } }
        public override bool JudgeCanDelete { get { return base.JudgeCanDelete && !Checked; } }

        protected override ButtonGroup CreateButtonGroup()
        {
            var g = base.CreateButtonGroup();
            var bl = (IBillBL<TDmo>)mBL;
            g.Actions.Add(new SimpleServerAction("审核", () => !IsNew && !Checked && !MinDmo.IsLocked && Role("审核"), () => { bl.Check(Dmo); Reload("审核成功"); }));
            g.Actions.Add(new SimpleServerAction("撤销", () => Checked && !MinDmo.IsLocked && Role("撤销"), () => { bl.UnCheck(Dmo); Reload("撤销成功"); }));
            var print = mDFInfo.Name + "Print.aspx?ID=" + DmoID;
            g.Actions.Add(new PreviewAction(print, () => CanPrint));
            g.Actions.Add(new PrintAction(print, () => CanPrint));
            g.Actions.Add(new BillReportSelectAction(print, () => CanPrint));
            return g;
        }

        protected override void BuildBody(HtmlForm form)
        {
            var vPanel = new VLayoutPanel();
            form.Controls.Add(vPanel);
            var head = vPanel.Add(new HLayoutPanel());
            head.Add(new LiteralControl(mDFInfo.LogicName + "号:"));
            head.Add(new Label { Text = IsNew ? "" : DmoID.ToString() });
            head.Add(dFContainer.CreateLabelFor("BillState"));
            head.Add(dFContainer.Add(new DFValueLabel(), "BillState"));
            BuildBillBody(vPanel);
            BuildBillFooterInfo(vPanel);
        }

        protected virtual void BuildBillBody(VLayoutPanel vPanel) { }

        protected virtual void BuildBillFooterInfo(VLayoutPanel vPanel)
        {
            var panel = vPanel.Add(new HLayoutPanel(), new VLayoutOption(HorizontalAlign.Center));
            foreach (var p in new[] { "CreateUser_Name", "CreateDate", "CheckUser_Name", "CheckDate" })
            {
                panel.Add(dFContainer.CreateLabelFor(p));
                panel.Add(dFContainer.Add(new DFValueLabel(), p));
            }
        }
    }

    /// <summary>Shows the object of ?ID= to a user with the role module.LogicName.访问.</summary>
    public class BaseDmoViewPage<TDmo, TBL> : AppBasePage where TDmo : Entity, new()
    {
        protected DFInfo mDFInfo = new DFInfo(typeof(TDmo));
        protected DFContainer dFContainer;
        TDmo mDmo;

        protected TDmo Dmo { get { return mDmo; } }

        protected virtual void InitRights()
        {
            if (CurrentUser == null || !CurrentUser.IsInRole(mDFInfo.Role("访问")))
                throw new AppSecurityException();
        }

        protected virtual void BuildBody(HtmlForm form) { }

        public virtual void AppToUI() { dFContainer.AppToUI(Dmo); }

        protected override void InitForm(HtmlForm form)
        {
            dFContainer = new DFContainer(mDFInfo);
            InitRights();
            long.TryParse(Request.QueryString["ID"], out var id);
            mDmo = ((IEntityBL<TDmo>)BIFactory.Create<TBL>()).Load(id) ?? throw new Exception("您所访问的" + mDFInfo.LogicName + "已不存在");
            mTitle.Title = mDFInfo.LogicName;
            BuildBody(form);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AppToUI();
        }
    }

    /// <summary>A page to print: no toolbar.</summary>
    public class PrintPageBase : AppBasePage { }

    /// <summary>Prints the object of ?ID= as the report that BuildReport makes.</summary>
    public class PrintPage<TDmo, TBL> : PrintPageBase where TDmo : Entity, new()
    {
        protected TDmo Dmo { get; private set; }

        protected virtual void BuildReport(BillReport report) { }

        protected override void InitForm(HtmlForm form)
        {
            long.TryParse(Request.QueryString["ID"], out var id);
            Dmo = ((IEntityBL<TDmo>)BIFactory.Create<TBL>()).Load(id) ?? throw new Exception("所要打印的单据不存在");
            var report = new BillReport();
            mTitle.Title = new DFInfo(typeof(TDmo)).LogicName;
            BuildReport(report);
            form.Controls.Add(report);
        }
    }
}

namespace FendaVan.Web.Pages.Actions
{
    /// <summary>A toolbar button: its text, when it is shown, and what it does on the server.</summary>
    public class SimpleServerAction : IAction
    {
        readonly Func<bool> mEnabled;
        readonly Action mExecute;

        public SimpleServerAction(string text, Func<bool> enabled, Action execute)
        {
            Text = text;
            mEnabled = enabled;
            mExecute = execute;
        }

        public string Text { get; }
        public bool Enabled { get { return mEnabled(); } }
        public virtual void Execute() { mExecute(); }
    }

    public class NewAction : SimpleServerAction
    {
        public NewAction(Func<bool> enabled) : base("新建", enabled, null) { }
        public string Url { get; set; }
        public override void Execute() { HttpContext.Current.Response.Redirect(Url); }
    }

    public class PreviewAction : SimpleServerAction
    {
        public PreviewAction(string url, Func<bool> enabled) : base("预览", enabled, () => HttpContext.Current.Response.Redirect(url)) { }
    }

    public class PrintAction : SimpleServerAction
    {
        public PrintAction(string url, Func<bool> enabled) : base("打印", enabled, () => HttpContext.Current.Response.Redirect(url)) { }
    }

    /// <summary>Reads the page, inserts a new object or updates the loaded one.</summary>
    public class SaveAction<T> : SimpleServerAction
    {
        public SaveAction(IEntityBL<T> bl, IDmoEditPage page) : base("保存", () => page.CanSave, () =>
        {
            page.GetFromUI();
            var p = (IDmoPage)page;
            if (p.IsNewDmo)
                bl.Insert((T)p.CurrentDmo);
            else
                bl.Update((T)p.CurrentDmo);
            page.AfterSave();
        }) { }
    }

    public class DeleteAction<T> : SimpleServerAction
    {
        public DeleteAction(IEntityBL<T> bl, IDmoEditPage page) : base("删除", () => page.CanDelete, () =>
        {
            bl.Delete((T)((IDmoPage)page).CurrentDmo);
            page.AfterDelete();
        }) { }
    }

    public class LockAction<T> : SimpleServerAction
    {
        public LockAction(IEntityBL<T> bl, IDmoEditPage page) : base("锁定", () => page.CanLock, () =>
        {
            bl.Lock((T)((IDmoPage)page).CurrentDmo);
            AspUtil.ReloadAndAlert((Page)page, "锁定成功");
        }) { }
    }

    public class UnLockAction<T> : SimpleServerAction
    {
        public UnLockAction(IEntityBL<T> bl, IDmoEditPage page) : base("解锁", () => page.CanUnLock, () =>
        {
            bl.UnLock((T)((IDmoPage)page).CurrentDmo);
            AspUtil.ReloadAndAlert((Page)page, "解锁成功");
        }) { }
    }
}

namespace FendaVan.WebControls2.BillReports
{
    public abstract class BillReportBand : Control { }

    public class BillReportBandCollection : List<BillReportBand> { }

    /// <summary>A printed report: its bands, one under another.</summary>
    public class BillReport : Control
    {
        public BillReportBandCollection Bands { get; } = new BillReportBandCollection();

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (var b in Bands)
                b.RenderControl(writer);
        }
    }

    /// <summary>Fields of the object as caption and value, so many to a row.</summary>
    public class DFInfoBand<T> : BillReportBand
    {
        readonly T mDmo;
        readonly int mColumns;
        readonly List<string> mFields = new List<string>();

        public DFInfoBand(T dmo, int columns)
        {
            mDmo = dmo;
            mColumns = columns;
        }

        public void AddField(string property) { mFields.Add(property); }

        protected override void Render(HtmlTextWriter writer)
        {
            var info = new DFInfo(typeof(T));
            writer.Write("<table class='band'>");
            for (int i = 0; i < mFields.Count; i++)
            {
                if (i % mColumns == 0)
                    writer.Write("<tr>");
                writer.Write("<th>" + HttpUtility.HtmlEncode(info.Fields[mFields[i]].LogicName) + "</th><td>"
                    + HttpUtility.HtmlEncode(DFContainer.Format(typeof(T).GetProperty(mFields[i]).GetValue(mDmo))) + "</td>");
                if (i % mColumns == mColumns - 1 || i == mFields.Count - 1)
                    writer.Write("</tr>");
            }
            writer.Write("</table>");
        }
    }

    public class HtmlBand : BillReportBand
    {
        readonly string mHtml;
        public HtmlBand(string html) { mHtml = html; }
        protected override void Render(HtmlTextWriter writer) { writer.Write(mHtml); }
    }
}
