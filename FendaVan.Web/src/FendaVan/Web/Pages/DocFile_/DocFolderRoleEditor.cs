/*
 * Renders every document folder as one table row holding a hidden folder ID, three check boxes
 * (access, upload, delete) and an indented, HTML-encoded folder name, and moves permissions
 * between those check boxes and a dictionary keyed by folder ID. CreateChildControls builds the
 * rows through CreateTree, and SetRoles and GetRoles then walk the same rows. Both rely on the
 * order in which CreateTree adds each cell's controls. The folder list is queried on the first
 * request and kept in ViewState, so a postback rebuilds the same rows in the same order without
 * another query.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVan.WebControls2;
using System.Web;
using System.Web.UI.HtmlControls;
using QUASALIA.BaseFunctions.BO;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using FendaVan.Web.Pages.Utils;
using System.Web.UI.WebControls;
using System.Web.UI;
using QUASALIA.BaseFunctions.BL;
using FendaVan.WPFFrameworks;
using System.Collections;
using FendaVan.WPFFrameworks.Utils;

namespace FendaVan.Web.Pages.DocFile_
{
    public class DocFolderRoleEditor : WebControl, INamingContainer
    {
        /// <summary>
        /// Holds one row per folder, each with a single cell; SetRoles and GetRoles read only
        /// Cells[0].
        /// </summary>
        private HtmlTable table;

        /// <summary>
        /// The table is filled before it is added to Controls, so the rows exist by the time
        /// SetRoles or GetRoles call EnsureChildControls.
        /// </summary>
        protected override void CreateChildControls()
        {
            table = new HtmlTable();
            CreateTree();
            this.Controls.Add(table);

            this.EnableViewState = true;
            base.CreateChildControls();
        }

        /// <summary>
        /// Folders missing from d end up with all three boxes cleared, so a call fully replaces
        /// whatever the boxes showed. For example, if d holds key 42 with only CanAccess true, row
        /// 42 gets just its first box checked and every other row is cleared.
        /// </summary>
        public void SetRoles(Dictionary<long, DocFolderRole> d) 
        {
            this.EnsureChildControls();
            foreach (HtmlTableRow tr in table.Rows)
            {
                HtmlTableCell td = tr.Cells[0];
                HtmlInputHidden hidden = null;
                CheckBox canAccess = null, canUpload = null, canDelete = null;
                foreach (Control ctrl in td.Controls)
                {
                    if (ctrl is HtmlInputHidden)
                    {
                        hidden = ctrl as HtmlInputHidden;
                    }
                    else if (ctrl is CheckBox)
                    {
                        // The check boxes are matched by position: CreateTree adds access, upload
                        // and delete in that order, so the first is access, the second upload and
                        // any later one delete. The trailing LiteralControl is neither type and is
                        // skipped.
                        if (canAccess == null) 
                        {
                            canAccess = ctrl as CheckBox;
                        }
                        else if (canUpload == null)
                        {
                            canUpload = ctrl as CheckBox;
                        }
                        else 
                        {
                            canDelete = ctrl as CheckBox;
                        }
                    }
                }
                // The hidden input holds the folder ID written by CreateTree, which joins the row
                // to its dictionary entry.
                long id = long.Parse(hidden.Value);
                DocFolderRole role = null;
                if (d.ContainsKey(id))
                {
                    role = d[id];
                }
                canAccess.Checked = (role != null && role.CanAccess);
                canUpload.Checked = (role != null && role.CanUpload);
                canDelete.Checked = (role != null && role.CanDelete);
            }
        }

        /// <summary>
        /// Builds a fresh DocFolderRole for every row, including rows with all boxes cleared. The
        /// result therefore lists every folder, not just the granted ones.
        /// </summary>
        public Dictionary<long, DocFolderRole> GetRoles()
        {
            this.EnsureChildControls();
            Dictionary<long, DocFolderRole> r = new Dictionary<long, DocFolderRole>();
            foreach (HtmlTableRow tr in table.Rows)
            {
                HtmlTableCell td = tr.Cells[0];
                HtmlInputHidden hidden = null;
                CheckBox canAccess = null, canUpload = null, canDelete = null;
                foreach (Control ctrl in td.Controls)
                {
                    if (ctrl is HtmlInputHidden)
                    {
                        hidden = ctrl as HtmlInputHidden;
                    }
                    else if (ctrl is CheckBox)
                    {
                        if (canAccess == null)
                        {
                            canAccess = ctrl as CheckBox;
                        }
                        else if (canUpload == null)
                        {
                            canUpload = ctrl as CheckBox;
                        }
                        else
                        {
                            canDelete = ctrl as CheckBox;
                        }
                    }
                }
                DocFolderRole role = new DocFolderRole();
                role.CanAccess = canAccess.Checked;
                role.CanUpload = canUpload.Checked;
                role.CanDelete = canDelete.Checked;
                // Dictionary.Add throws ArgumentException if two rows carry the same folder ID.
                r.Add(long.Parse(hidden.Value), role);
            }
            return r;
        }

        private void CreateTree()
        {
            // When this runs from inside CreateChildControls, the call returns at once because
            // child-control creation is already in progress.
            this.EnsureChildControls();

            IList folders;
            // On a postback the rows come from the list saved here, so the posted check-box values
            // bind to rows in the same positions as on the first request.
            if (!this.Page.IsPostBack)
            {
                //取出数据，按照顺序放入到结果集中
                DmoQuery query = new DmoQuery(typeof(DocFolder));
                // TreeUtil sets the ordering, so each folder is listed in tree order and its Depth
                // can drive the indentation.
                TreeUtil.AddTreeOrderBy(query.OrderBy);
                using (IDmoSession session = Dmo.NewSession())
                {
                    folders = session.ExecuteList(query);
                }
                ViewState["Data"] = folders;
            }
            else
            {
                folders = ViewState["Data"] as IList;
            }

            foreach (DocFolder folder in folders)
            {
                HtmlTableRow tr = new HtmlTableRow();
                tr.EnableViewState = true;
                HtmlTableCell td = new HtmlTableCell();
                td.EnableViewState = true;
                tr.Cells.Add(td);
                table.Rows.Add(tr);
                //创建文件夹结构（缩进和名称）和选择框  
                HtmlInputHidden hidden = new HtmlInputHidden();
                hidden.Value = folder.ID.ToString();
                td.Controls.Add(hidden);

                CheckBox cb1 = new CheckBox();
                cb1.Text = "访问";
                td.Controls.Add(cb1);

                CheckBox cb2 = new CheckBox();
                cb2.Text = "上传";
                td.Controls.Add(cb2);

                CheckBox cb3 = new CheckBox();
                cb3.Text = "删除";
                td.Controls.Add(cb3);

                // Only the folder name is HTML-encoded; the prefix from
                // TreeUtil.GetTreePrefix(folder.Depth) is written as it is.
                td.Controls.Add(new LiteralControl(TreeUtil.GetTreePrefix(folder.Depth) + HttpUtility.HtmlEncode(folder.Name)));
            }
        }

    }
}
