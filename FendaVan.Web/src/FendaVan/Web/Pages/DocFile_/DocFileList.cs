/*
 * Lists the files of the document folder named by the ID query string. The current user can
 * download or view them, upload new ones and delete them, as that user's folder role allows.
 * InitForm loads the folder, checks the role, stores the upload and delete flags, and builds the
 * button and grid. OnLoad depends on the folder and grid that InitForm sets up, and on the first
 * request it attaches the folder's file query to the grid. Upload and delete both end by rebinding
 * the grid so the list shows the change.
 */
using System;
using System.Data;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FendaVan.WebControls2;
using FendaVan.Web.Pages.DFDataTableEditors;

namespace FendaVan.Web.Pages.DocFile_
{
    /// <summary>
    /// 文档列表页面
    /// </summary>
    class DocFileList : AppBasePage
    {
        #region 控件
        /// <summary>
        /// Created in InitForm. OnLoad, the upload button and the delete handler all use it to
        /// rebind the list.
        /// </summary>
        DFBrowseGrid grid;
        #endregion

        #region Private 字段
        private DocFolder mDocFolder;
        /// <summary>
        /// Both flags come from the user's role on this folder. They decide whether the upload
        /// button and the delete column are built.
        /// </summary>
        private bool mCanDelete;
        private bool mCanUpload;

        #endregion

        #region Public 属性
        public bool CanDelete
        {
            get
            {
                return mCanDelete;
            }
        }

        public bool CanUpload
        {
            get
            {
                return mCanUpload;
            }
        }

        #endregion

        #region Protected 方法
        protected override void InitForm(System.Web.UI.HtmlControls.HtmlForm form)
        {
            IDocFolderBL bl = BIFactory.Create<IDocFolderBL>();

            // long.Parse throws when the ID parameter is missing or not a number, so the page
            // fails before any control is built.
            this.mDocFolder = bl.Load(long.Parse(Request.QueryString["ID"]));
            if (mDocFolder == null)
            {
                throw new Exception("您所访问的文档目录已不存在");
            }

            // Access is checked for this user. No access ends the request with an exception, the
            // same as a missing folder.
            DocFolderRole role = bl.GetRole(mDocFolder.ID, CurrentUser.ID);
            if (!role.CanAccess)
            {
                throw new Exception("您没有权限访问此目录");
            }
            this.mCanUpload = role.CanUpload;
            this.mCanDelete = role.CanDelete;

            VLayoutPanel vPanel = new VLayoutPanel();
            form.Controls.Add(vPanel);

            if (this.CanUpload)
            {
                TSButton btn = new TSButton("上传文件");
                string uploadPage = "UploadFile.aspx?ID=" + mDocFolder.ID;
                // The uid parameter makes each dialog URL distinct. The script returns false when
                // the dialog gives back null, which for an ASP.NET button cancels the postback, so
                // the Click handler rebinds the grid only when a value came back.
                string js = "var returnValue = ShowDialog('" + uploadPage + "&uid=' + new Date().valueOf());return returnValue != null;";
                btn.OnClientClick = js;
                btn.Click += new EventHandler((_,e)=>
                {
                    this.grid.DataBind();
                });
                vPanel.Add(btn, new VLayoutOption(HorizontalAlign.Left));
            }

            this.grid = new DFBrowseGrid(new DFDataTableEditor());
            this.grid.Width = Unit.Percentage(100);
            vPanel.Add(grid);
            
            grid.Columns.Add(new DFBrowseGridColumn("FileName"));
            grid.Columns.Add(new DFBrowseGridColumn("Size"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateUser_Name"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateTime"));
            // Computed once per request and shared by every row's links.
            string uidUrlParam = "&uid=" + DateTime.Now.Ticks;
            grid.Columns.Add(new DFBrowseGridCustomExtColumn((row, cell, rowIndex) =>
            {
                HyperLink linkDown = new HyperLink();
                
                linkDown.Text = "下载";
                linkDown.Target = "_blank";
                // Download=1 marks the download link. The view link below uses the same URL
                // without it.
                linkDown.NavigateUrl = "Download.aspx?Download=1&ID=" + row["ID"] + uidUrlParam;
                cell.Controls.Add(linkDown);

                string contentType = row["ContentType"].ToString();
                // Only image and text content types get the extra view link. For example,
                // image/png gets both links, while application/pdf gets only the download link.
                if (contentType.StartsWith("image/") || contentType.StartsWith("text/"))
                {
                    cell.Controls.Add(new LiteralControl("&nbsp;"));
                    HyperLink linkVisit = new HyperLink();
                    linkVisit.Text = "查看";
                    linkVisit.Target = "_blank";
                    linkVisit.NavigateUrl = "Download.aspx?ID=" + row["ID"] + uidUrlParam;
                    cell.Controls.Add(linkVisit);
                }
            }
            ));

            if (this.CanDelete)
            {
                grid.Columns.Add(new DFBrowseGridCustomExtColumn((row, cell, rowIndex) =>
                    {
                        cell.Controls.Add(new DFGridButton(rowIndex, "删除", new EventHandler(
                            delegate(object sender, EventArgs e)
                            {
                                // RowID is the row index the button was created with. It is used
                                // to find the row in the grid's current data.
                                int rowID = ((DFGridButton)sender).RowID;
                                DFDataRow dataRow = this.grid.CurrentData.Data.Rows[rowID];
                                long id = (long)dataRow["ID"];
                                IDocFileBL bl1 = BIFactory.Create<IDocFileBL>();
                                DocFile file = bl1.LoadMinDmo(id);
                                // A file that is already gone is skipped, but the grid is rebound
                                // either way.
                                if (file != null)
                                {
                                    bl1.Delete(file);
                                }
                                grid.DataBind();
                            })));
                    }));
            }
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // No query is built here on postbacks. The upload and delete handlers rebind the grid
            // themselves.
            if (!IsPostBack)
            {
                DQueryDom query = new DQueryDom(new JoinAlias(typeof(DocFile)));
                // Limits rows to this folder. It selects ID and ContentType, which the link column
                // reads, plus FileName and RowVersion.
                query.Where.Conditions.Add(DQCondition.EQ("DocFolder_ID", mDocFolder.ID));
                query.Columns.Add(DQSelectColumn.Field("ID"));
                query.Columns.Add(DQSelectColumn.Field("FileName"));
                query.Columns.Add(DQSelectColumn.Field("ContentType"));
                query.Columns.Add(DQSelectColumn.Field("RowVersion"));
                query.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID", true));
                grid.Query = query;
                this.grid.DataBind();
            }
        }
        #endregion
    }
}
