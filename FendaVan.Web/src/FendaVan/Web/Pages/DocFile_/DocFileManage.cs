/*
 * Builds a two-column document browsing page: on the left, a tree of every document folder from a
 * single query ordered by TreeUtil.AddTreeOrderBy; on the right, an iframe named DocFileList that
 * first shows Empty.aspx. Tree nodes for folders the current user may access link to
 * DocFileList.aspx with the folder ID and target that iframe, so a click loads that folder's file
 * list beside the tree. InitForm first loads the folder named by the FolderID query string, if one
 * is given, and then builds both panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using FendaVan.WebControls2;
using System.Web.UI.WebControls;
using FendaVan.Web.Pages;
using QUASALIA.BaseFunctions.BO;
using FendaVan.WPFFrameworks.Filters;
using QUASALIA.BaseFunctions.BL;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using FendaVan.WPFFrameworks.Utils;
using Forks.Web.Pages.CustomProperties;
using FendaVan.WebControls2.Collections;

namespace FendaVan.Web.Pages.DocFile_
{
    class DocFileManage : AppBasePage, IDmoEditPage
    {
        /// <summary>
        /// Shared by AddChildNode, which calls GetRole on it once for every folder placed in the
        /// tree.
        /// </summary>
        private readonly IDocFolderBL docFolderBL = BIFactory.Create<IDocFolderBL>();
        /// <summary>
        /// Stays null when the request has no FolderID.
        /// </summary>
        private DocFolder mDocFolder;
        protected override void InitForm(System.Web.UI.HtmlControls.HtmlForm form)
        {
            if (Request.QueryString["FolderID"] != null)
            {
                var folderBL = BIFactory.Create<IDocFolderBL>();
                // long.Parse throws on a non-numeric FolderID, and a missing folder throws on the
                // next line, so the page fails before any controls are added.
                mDocFolder = folderBL.Load(long.Parse(Request.QueryString["FolderID"]));
                if (mDocFolder == null) throw new Exception("您要访问的文档目录已不存在");
            }
            form.Controls.Add(new LiteralControl("<h1>网络文档</h1>"));
            // Two columns and one row: the tree cell spans column 0 to 1 with a fixed 300 pixel
            // width, and the frame cell spans column 1 to 2.
            TableLayoutPanel table = new TableLayoutPanel(2, 1);
            VLayoutPanel vTreePanel = new VLayoutPanel();
            VLayoutPanel vListPanel = new VLayoutPanel();
            table.Add(0, 1, 0, 1, vTreePanel, new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top, Unit.Pixel(300)));
            table.Add(1, 2, 0, 1, vListPanel);
            CreateLeft(vTreePanel);
            CreateCenter(vListPanel);
            form.Controls.Add(table);
        }
        /// <summary>
        /// Recursively attaches every folder whose ParentID equals nodeID, scanning the whole flat
        /// list at each level, so siblings keep the query's order. Example: A (ID 1, parent 0) and
        /// B (ID 2, parent 1) with nodeID 0 adds A; the recursion with 1 adds B under A; the
        /// recursion with 2 finds nothing.
        /// </summary>
        private void AddChildNode(long nodeID, TreeNodeCollection childs, IList list)
        {
            foreach (DocFolder folder in list)
            {
                if (folder.ParentID == nodeID)
                {
                    TreeNode node = new TreeNode();
                    // Folder names are HTML-encoded before they become node text.
                    node.Text = System.Web.HttpUtility.HtmlEncode(folder.Name);
                    // Folders without access are still shown, so accessible subfolders below them
                    // stay reachable; clicking such a node only expands it.
                    if (docFolderBL.GetRole(folder.ID, CurrentUser.ID).CanAccess)
                    {
                        node.NavigateUrl = "DocFileList.aspx?ID=" + folder.ID;
                    }
                    else
                    {
                        node.SelectAction = TreeNodeSelectAction.Expand;
                    }
                    // Matches the iframe name written in CreateCenter, so the link opens inside
                    // that frame.
                    node.Target = "DocFileList";
                    childs.Add(node);
                    // The recursion runs for every folder, whether or not it is accessible.
                    AddChildNode(folder.ID, node.ChildNodes, list);
                }
            }
        }
        #region IMetaDataEditPage 成员

        public void GetFromUI()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AppToUI()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool CanSave
        {
            get { return true; }
        }

        public bool CanDelete
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool CanLock
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool CanUnLock
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool CanPrint
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public void AfterSave()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AfterDelete()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
        private void CreateLeft(VLayoutPanel vPanel)
        {
            vPanel.Add(new LiteralControl("<h2>文档目录</h2>"), new VLayoutOption(HorizontalAlign.Left));
            #region
            TreeView trvProduct = new TreeView();
            trvProduct.ShowLines = true;
            // Only the first level of folders is expanded when the page first renders.
            trvProduct.ExpandDepth = 1;
            #region 构建查询条件
            var query = new DmoQuery(typeof(DocFolder));
            //文档目录比较明确需要自定义排序 - 文档号2.1.2 - 2012-5-4
            TreeUtil.AddTreeOrderBy(query.OrderBy);
            #endregion
            IList list = null;
            // The session is disposed right after the query; ExecuteList has already returned the
            // list that AddChildNode reads.
            using (var session = Forks.EnterpriseServices.DomainObjects2.Dmo.NewSession())
            {
                list = session.ExecuteList(query);
            }
            // Parent ID 0 marks top-level folders.
            AddChildNode(0, trvProduct.Nodes, list);
            vPanel.Add(trvProduct, new VLayoutOption(HorizontalAlign.Left));
            trvProduct.DataBind();
            #endregion
        }
        /// <summary>
        /// 建立右面的文档列表框架
        /// </summary>
        /// <param name="vPanel"></param>
        private void CreateCenter(VLayoutPanel vPanel)
        {
            String strFrame = @"<iframe marginWidth='0' marginHeight='0' frameBorder='0' width='640' scrolling='auto' height='480' name='DocFileList' src='{ApplicationPath}/Empty.aspx'></iframe>";
            // Trimming the slash avoids a double slash when the application sits at the site root:
            // "/" becomes "" and the frame source becomes "/Empty.aspx".
            strFrame = strFrame.Replace("{ApplicationPath}", Request.ApplicationPath.TrimEnd('/'));
            vPanel.Add(new LiteralControl(strFrame));
        }
    }
}
