/*
 * Builds the sheet management screen: a folder tree on the left and an iframe named SheetBillList
 * on the right. CreateLeft loads the SheetFolder records in tree order in one read-committed
 * session, then AddChildNode builds the tree recursively from that flat list, starting at parent
 * ID 0. Folders the user may access link to SheetBillList.aspx with the iframe as target, so
 * selecting one shows its bills there; the rest only expand. The IDmoEditPage members at the end
 * throw when called, except CanSave, which returns true.
 */
namespace FendaVan.Web.Pages.Sheet_.SheetBill_
{
    using QUASALIA.BaseFunctions.BL;
    using QUASALIA.BaseFunctions.BO;
    using Forks.EnterpriseServices.BusinessInterfaces;
    using Forks.EnterpriseServices.DomainObjects2;
    using Forks.EnterpriseServices.DomainObjects2.DQuery;
    using System;
    using System.Collections;
    using System.Data;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using FendaVan.WebControls2;

    internal class SheetBillManage : AppBasePage, IDmoEditPage, IServerPage
    {
        /// <summary>
        /// One BL instance per page, used for a role lookup on each tree node.
        /// </summary>
        private ISheetFolderBL sheetFolderBL = BIFactory.Create<ISheetFolderBL>();

        protected override void InitForm(HtmlForm form)
        {
            form.Controls.Add(new LiteralControl("<h1>电子表单</h1>"));
            TableLayoutPanel table = new TableLayoutPanel(2, 1);
            VLayoutPanel treeWraper = new VLayoutPanel();
            VLayoutPanel rightWraper = new VLayoutPanel();
            table.Add(0, 1, 0, 1, treeWraper, new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top, Unit.Pixel(300)));
            table.Add(1, 2, 0, 1, rightWraper);
            CreateLeft(treeWraper);
            CreateCenter(rightWraper);
            form.Controls.Add(table);
        }

        /// <summary>
        /// Scans the whole list once per call and calls itself for each matched folder, so building
        /// the tree makes one pass over the list per added node plus one for the root; a folder
        /// whose ParentID is neither 0 nor a loaded folder never appears.
        /// </summary>
        private void AddChildNode(long nodeID, TreeNodeCollection childs, IList list)
        {

            foreach (SheetFolder folder in list)
            {
                if (folder.ParentID == nodeID)
                {
                    TreeNode node = new TreeNode();
                    // Folder names are HTML-encoded before being set as the node text.
                    node.Text = System.Web.HttpUtility.HtmlEncode(folder.Name);
                    if (sheetFolderBL.GetRole(folder.ID).CanAccess)
                    {
                        node.NavigateUrl = "SheetBillList.aspx?ID=" + folder.ID.ToString();
                    }
                    else
                    {
                        // A folder without access still shows, so its accessible children can be
                        // reached; selecting it only expands it.
                        node.SelectAction = TreeNodeSelectAction.Expand;
                    }
                    // Names the iframe created in CreateCenter, so the links load there instead of
                    // replacing this page.
                    node.Target = "SheetBillList";
                    childs.Add(node);
                    AddChildNode(folder.ID, node.ChildNodes, list);
                }
            }
        }

        private void CreateLeft(VLayoutPanel vPanel)
        {
            vPanel.Add(new LiteralControl("<h2>电子表单目录</h2>"), new VLayoutOption(HorizontalAlign.Left));
            TreeView tree = new TreeView();
            tree.ShowLines = true;
            // Only the first level starts expanded.
            tree.ExpandDepth = 1;
            DmoQuery query = new DmoQuery(typeof(SheetFolder));
            WPFFrameworks.Utils.TreeUtil.AddTreeOrderBy(query.OrderBy);
            IList list = null;
            // The session is disposed right after the read; the loaded list is used after it
            // closes.
            using (var sess = Dmo.NewSession(0, SessionBehaviors.Default, IsolationLevel.ReadCommitted))
            {
                list = sess.ExecuteList(query);
            }
            // Parent ID 0 picks the top-level folders.
            AddChildNode(0, tree.Nodes, list);
            vPanel.Add(tree, new VLayoutOption(HorizontalAlign.Left));
            tree.DataBind();
        }

        private void CreateCenter(VLayoutPanel vPanel)
        {
            string sTag = "<iframe marginWidth='0' marginHeight='0' frameBorder='0' width='640' scrolling='no' height='480' name='SheetBillList' src='{ApplicationPath}/Empty.aspx'></iframe>";
            // ApplicationPath is "/" at the site root, so trimming the trailing slash avoids a
            // double slash before Empty.aspx.
            sTag = sTag.Replace("{ApplicationPath}", base.Request.ApplicationPath.TrimEnd('/'));
            vPanel.Add(new LiteralControl(sTag));
        }

        #region 不需要的方法
        /// <summary>
        /// These interface members, except CanSave, throw when called.
        /// </summary>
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
    }
}
