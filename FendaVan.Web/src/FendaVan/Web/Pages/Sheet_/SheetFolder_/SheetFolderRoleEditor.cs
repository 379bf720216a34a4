/*
 * Renders an editable grid of per-folder permissions, with one table row for each sheet folder.
 * Each row's only cell holds a hidden input with the folder ID, nine checkboxes and the folder's
 * indented name. SetRoles copies a folder-ID-to-role dictionary into the checkboxes, and GetRoles
 * builds a new dictionary back from them. Both find the controls by type and position, so the nth
 * CheckBox in a cell always stands for the nth permission. The folder list is queried on the first
 * request and kept in ViewState["Data"], so postbacks rebuild the same rows in the same order
 * without touching the database.
 */
using QUASALIA.BaseFunctions.BO;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FendaVan.WPFFrameworks.Utils;

namespace FendaVan.Web.Pages.Sheet_.SheetFolder_
{
    public class SheetFolderRoleEditor : WebControl, INamingContainer
    {
        /// <summary>
        /// Filled by CreateTree inside CreateChildControls; SetRoles and GetRoles call
        /// EnsureChildControls first so that it exists and has its rows.
        /// </summary>
        private HtmlTable table;

        protected override void CreateChildControls()
        {
            table = new HtmlTable();
            // Rows are built before the table joins the control tree, and they are rebuilt on
            // every request so the posted checkbox states can be matched back to the same
            // controls.
            CreateTree();
            Controls.Add(table);
            EnableViewState = true;
            base.CreateChildControls();
        }

        /// <summary>
        /// Any folder that has no entry in d gets all nine boxes cleared rather than kept. For
        /// example, with d = {5: role with only CanAccess}, folder 5 shows one ticked box and every
        /// other folder shows none.
        /// </summary>
        public void SetRoles(Dictionary<long, SheetFolderRole> d)
        {
            EnsureChildControls();
            foreach (HtmlTableRow row in table.Rows)
            {
                HtmlTableCell cell = row.Cells[0];
                HtmlInputHidden hidden = null;
                CheckBox cbAccess = null;
                CheckBox cbNew = null;
                CheckBox cbEdit = null;
                CheckBox cbDelete = null;
                CheckBox cbCheck = null;
                CheckBox cbUncheck = null;
                CheckBox cbLock = null;
                CheckBox cbUnlock = null;
                CheckBox cbQuery = null;
                // Checkboxes are matched by the order they were added in CreateTree: the first
                // fills cbAccess, the second cbNew, and so on through cbQuery. Reordering the
                // creation code changes which permission each box means.
                foreach (var control in cell.Controls)
                    if (control is HtmlInputHidden)
                        hidden = control as HtmlInputHidden;
                    else if (control is CheckBox)
                    {
                        if (cbAccess == null)
                            cbAccess = control as CheckBox;
                        else if (cbNew == null)
                            cbNew = control as CheckBox;
                        else if (cbEdit == null)
                            cbEdit = control as CheckBox;
                        else if (cbDelete == null)
                            cbDelete = control as CheckBox;
                        else if (cbCheck == null)
                            cbCheck = control as CheckBox;
                        else if (cbUncheck == null)
                            cbUncheck = control as CheckBox;
                        else if (cbLock == null)
                            cbLock = control as CheckBox;
                        else if (cbUnlock == null)
                            cbUnlock = control as CheckBox;
                        else if (cbQuery == null)
                            cbQuery = control as CheckBox;
                    }
                // The hidden value was written from folder.ID in CreateTree, so it parses back to
                // the dictionary key.
                var id = long.Parse(hidden.Value);
                SheetFolderRole r = null;
                // A missing key leaves r null, and each assignment below then yields false.
                if (d.ContainsKey(id))
                    r = d[id];
                cbAccess.Checked = r != null && r.CanAccess;
                cbNew.Checked = r != null && r.CanNew;
                cbEdit.Checked = r != null && r.CanEdit;
                cbDelete.Checked = r != null && r.CanDelete;
                cbCheck.Checked = r != null && r.CanCheck;
                cbUncheck.Checked = r != null && r.CanUnCheck;
                cbLock.Checked = r != null && r.CanLock;
                cbUnlock.Checked = r != null && r.CanUnLock;
                cbQuery.Checked = r != null && r.CanQuery;
            }
        }

        /// <summary>
        /// Returns one entry for every row, including folders with every box unticked, so the
        /// result always covers every listed folder. A folder ID that appeared twice would make
        /// dic.Add throw.
        /// </summary>
        public Dictionary<long, SheetFolderRole> GetRoles()
        {
            EnsureChildControls();
            var dic = new Dictionary<long, SheetFolderRole>();
            foreach (HtmlTableRow row in table.Rows)
            {
                HtmlTableCell cell = row.Cells[0];
                HtmlInputHidden hidden = null;
                CheckBox cbAccess = null;
                CheckBox cbNew = null;
                CheckBox cbEdit = null;
                CheckBox cbDelete = null;
                CheckBox cbCheck = null;
                CheckBox cbUncheck = null;
                CheckBox cbLock = null;
                CheckBox cbUnlock = null;
                CheckBox cbQuery = null;
                // The positional scan must stay identical to the one in SetRoles, or the
                // permissions read back would shift by one.
                foreach (var control in cell.Controls)
                    if (control is HtmlInputHidden)
                        hidden = control as HtmlInputHidden;
                    else if (control is CheckBox)
                    {
                        if (cbAccess == null)
                            cbAccess = control as CheckBox;
                        else if (cbNew == null)
                            cbNew = control as CheckBox;
                        else if (cbEdit == null)
                            cbEdit = control as CheckBox;
                        else if (cbDelete == null)
                            cbDelete = control as CheckBox;
                        else if (cbCheck == null)
                            cbCheck = control as CheckBox;
                        else if (cbUncheck == null)
                            cbUncheck = control as CheckBox;
                        else if (cbLock == null)
                            cbLock = control as CheckBox;
                        else if (cbUnlock == null)
                            cbUnlock = control as CheckBox;
                        else if (cbQuery == null)
                            cbQuery = control as CheckBox;
                    }
                // Fresh role objects are built, so only the nine permission flags carry over, not
                // any other state of the roles passed to SetRoles.
                var r = new SheetFolderRole();
                r.CanAccess = cbAccess.Checked;
                r.CanNew = cbNew.Checked;
                r.CanEdit = cbEdit.Checked;
                r.CanDelete = cbDelete.Checked;
                r.CanCheck = cbCheck.Checked;
                r.CanUnCheck = cbUncheck.Checked;
                r.CanLock = cbLock.Checked;
                r.CanUnLock = cbUnlock.Checked;
                r.CanQuery = cbQuery.Checked;
                dic.Add(long.Parse(hidden.Value), r);
            }
            return dic;
        }

        /// <summary>
        /// Fills the table with one row per folder. The data source depends on the request: a
        /// database query on the first load, and ViewState on later postbacks.
        /// </summary>
        private void CreateTree()
        {
            EnsureChildControls();
            IList folders;
            if (!Page.IsPostBack)
            {
                var query = new DmoQuery(typeof(SheetFolder));
                // Uses the same TreeUtil ordering that SheetFolderList applies, so rows line up
                // with the depth-based indentation.
                TreeUtil.AddTreeOrderBy(query.OrderBy);
                using (var session = Dmo.NewSession())
                {
                    folders = session.ExecuteList(query);
                }
                // Kept so that later postbacks rebuild exactly these rows even if folders change
                // in the meantime.
                ViewState["Data"] = folders;
            }
            else
            {
                folders = ViewState["Data"] as IList;
            }

            foreach (SheetFolder folder in folders)
            {
                HtmlTableRow row = new HtmlTableRow();
                row.EnableViewState = true;
                HtmlTableCell cell = new HtmlTableCell();
                cell.EnableViewState = true;
                row.Cells.Add(cell);
                table.Rows.Add(row);

                // The hidden input is added first; SetRoles and GetRoles pick it out by type, not
                // position.
                HtmlInputHidden hidden = new HtmlInputHidden();
                hidden.Value = folder.ID.ToString();
                cell.Controls.Add(hidden);

                // The nine checkboxes are added in a fixed order (access, new, edit, delete,
                // check, uncheck, lock, unlock, query) that the positional scans in SetRoles and
                // GetRoles depend on.
                CheckBox cbAccess = new CheckBox();
                cbAccess.Text = "访问";
                cell.Controls.Add(cbAccess);

                CheckBox cbNew = new CheckBox();
                cbNew.Text = "新建";
                cell.Controls.Add(cbNew);

                CheckBox cbEdit = new CheckBox();
                cbEdit.Text = "编辑";
                cell.Controls.Add(cbEdit);

                CheckBox cbDelete = new CheckBox();
                cbDelete.Text = "删除";
                cell.Controls.Add(cbDelete);

                CheckBox cbCheck = new CheckBox();
                cbCheck.Text = "审核";
                cell.Controls.Add(cbCheck);

                CheckBox cbUncheck = new CheckBox();
                cbUncheck.Text = "撤销";
                cell.Controls.Add(cbUncheck);

                CheckBox cbLock = new CheckBox();
                cbLock.Text = "锁定";
                cell.Controls.Add(cbLock);

                CheckBox cbUnlock = new CheckBox();
                cbUnlock.Text = "解锁";
                cell.Controls.Add(cbUnlock);

                CheckBox cbQuery = new CheckBox();
                cbQuery.Text = "查询";
                cell.Controls.Add(cbQuery);

                // The name is HTML-encoded because a LiteralControl writes its text as raw markup.
                // The prefix comes from folder.Depth.
                cell.Controls.Add(new LiteralControl(TreeUtil.GetTreePrefix(folder.Depth) + System.Web.HttpUtility.HtmlEncode(folder.Name)));
            }
        }
    }
}
