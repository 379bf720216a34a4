/*
 * Edit form for a document folder: its name, parent folder and remark are bound through
 * dFContainer, and below them two grids side by side edit the folder's group and user permission
 * collections on Dmo. When CanSave is true, each grid gets a picker and an add button that append
 * a role row carrying the chosen ID and its looked-up name. Grid rows can be edited and deleted
 * only while CanSave holds. GetFromUI extends the base form read so that grid edits also reach
 * Dmo.
 */
using QUASALIA.BaseFunctions.BO;
using FendaVan.WebControls2;
using FendaVan.Web.Pages;
using Forks.EnterpriseServices.DataForm;
using System.Web.UI;
using Forks.Web.Pages.UI;
using System.Web.UI.WebControls;
using System;
using FendaVan.Web.Pages.Utils;
using System.Web.UI.HtmlControls;
using FendaVan.WPFFrameworks.Utils;
using Forks.EnterpriseServices.BusinessInterfaces;
using QUASALIA.BaseFunctions.BL;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WebControls2.Collections;
using Forks.Utils.Collections;


namespace FendaVan.Web.Pages.DocFile_
{
    class DocFolderEdit : BaseInfoEditPage<DocFolder,IDocFolderBL>
    {
        protected override void BuildBody(HtmlForm form)
        {
            #region
            var vPanel = new VLayoutPanel();
            form.Controls.Add(vPanel);
           
            // j is the current row: each label goes in row j, and the ++j in the control's Add
            // moves to the next row, so Name sits in row 0, ParentID in row 1 and Remark in row 2.
            var table = new TableLayoutPanel(2,5);
            table.Align = HorizontalAlign.Center;
            vPanel.Add(table);

            int j = 0;
            table.Add(0, 1, j, j + 1, dFContainer.CreateLabelFor("Name", 4));
            table.Add(1, 2, j, ++j, dFContainer.Add(new DFTextBox(), "Name"), new TableLayoutOption(Unit.Pixel(300)));

            table.Add(0, 1, j, j + 1,dFContainer.CreateLabelFor("ParentID", 4));
            var choiceBox = InputCreator.DFChoiceBox("文档目录", "ParentTreeName");
            choiceBox.EnableTopItem = true;
            table.Add(1, 2, j, ++j, dFContainer.Add(choiceBox, "ParentID"));

            table.Add(0, 1, j, j + 1, dFContainer.CreateLabelFor("Remark", 4));
            table.Add(1, 2, j, ++j, dFContainer.Add(InputCreator.DFTextBoxFromRemark, "Remark"));
            #endregion
            #region
            var table2 = new TableLayoutPanel(2, 1);
            vPanel.Add(table2);
            VLayoutPanel vLeft = new VLayoutPanel();
            VLayoutPanel vRight = new VLayoutPanel();
            table2.Add(0, 1, 0, 1, vLeft, new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top, Unit.Percentage(50)));
            table2.Add(1, 2, 0, 1, vRight, new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top, Unit.Percentage(50)));
            // Both builders assign the grid fields that the add handlers and GetFromUI use later.
            BuildGroupRoles(vLeft);
            BuildUserRoles(vRight);
            #endregion
        }
        private void BuildGroupRoles(VLayoutPanel vPanel)
        {
            #region
            var hPanel = new HLayoutPanel();
            vPanel.Add(hPanel, new VLayoutOption(HorizontalAlign.Left));
            hPanel.Add(new LiteralControl("<h2>用户组授权</h2>"));
            // Without save rights the picker and add button are never created, leaving a read-only
            // grid.
            if (CanSave)
            {
                var groupBox = new ChoiceBox("Wpf_Groups");
                groupBox.EnableInputArgument = true;
                hPanel.Add(groupBox);
                var btn = hPanel.Add(new TSButton("新增"));
                btn.Click += (sender, e) =>
                {
                    // Copies checkbox edits already made in existing rows into Dmo.GroupRoles
                    // before DataBind rebuilds the grid from that collection; without this those
                    // edits would be lost.
                    gridGroup.GetFromUI();
                    if (groupBox.IsEmpty)
                        throw new Exception("您没有选择用户组");
                    // Convert.ToInt64 throws if the picker value is not numeric.
                    var groupID = Convert.ToInt64(groupBox.Value);
                    // The name is stored on the row because the Group_Name column is shown but
                    // never editable.
                    string groupName = BLUtil.GetDmoProperty<FendaVan.WebPluginFramework.Security.Group, string>(groupID, "Name");
                    // Picking a group that already has a row adds a second row; this handler does
                    // not look for an existing entry.
                    Dmo.GroupRoles.Add(new DocFolderRole_Group()
                    {
                        Group_ID = groupID,
                        Group_Name = groupName
                    });
                    gridGroup.DataBind();
                    // Clears the picker so the next add starts empty.
                    groupBox.DisplayValue = groupBox.Value = string.Empty;
                };
            }
            #region
            // The lambda reads Dmo.GroupRoles on each call, so the editor follows Dmo even if it
            // is replaced.
            var gridEditor = new DFCollectionEditor<DocFolderRole_Group>(()=>Dmo.GroupRoles);

            gridEditor.AllowDeletionFunc = () => CanSave;
            gridEditor.CanDeleteFunc = (group) => CanSave;
            // Only the permission checkboxes can be edited, and only with save rights.
            gridEditor.IsEditableFunc = (field, group) => CanSave && field.Name != "Group_Name";
            gridGroup = new DFEditGrid(gridEditor);
            gridGroup.DFGridSetEnabled = false;
            vPanel.Add(gridGroup, new VLayoutOption(HorizontalAlign.Left));
            gridGroup.Columns.Add(new DFEditGridColumn("Group_Name"));
            gridGroup.Columns.Add(new DFEditGridColumn<DFCheckBox>("CanAccess"));
            gridGroup.Columns.Add(new DFEditGridColumn<DFCheckBox>("CanUpload"));
            gridGroup.Columns.Add(new DFEditGridColumn<DFCheckBox>("CanDelete"));
            #endregion
            #endregion
        }

        /// <summary>
        /// Assigned in BuildGroupRoles and BuildUserRoles, so BuildBody must run before GetFromUI
        /// or the add handlers use them.
        /// </summary>
        private DFEditGrid gridGroup;
        private DFEditGrid gridUser;
        private void BuildUserRoles(VLayoutPanel vPanel)
        {
            #region
            var hPanel = new HLayoutPanel();
            vPanel.Add(hPanel, new VLayoutOption(HorizontalAlign.Left));
            hPanel.Add(new LiteralControl("<h2>用户授权</h2>"));
            if (CanSave)
            {
                var userBox = new ChoiceBox("未停用的操作员");
                userBox.EnableInputArgument = true;
                hPanel.Add(userBox);
                var btn = hPanel.Add(new TSButton("新增"));
                btn.Click += (sender, e) =>
                {
                    // Copies pending checkbox edits into Dmo.UserRoles before the grid is rebound,
                    // as in the group handler.
                    gridUser.GetFromUI();
                    if (userBox.IsEmpty)
                        throw new Exception("您没有选择用户");
                    var userID = Convert.ToInt64(userBox.Value);
                    // The user's name is looked up by ID for the read-only User_Name column; a
                    // user already in the grid gets another row.
                    string name = BLUtil.GetDmoProperty<FendaVan.WebPluginFramework.WpfUser, string>(userID, "Name");
                    Dmo.UserRoles.Add(new DocFolderRole_User()
                    {
                        User_ID = userID,
                        User_Name = name
                    });
                    gridUser.DataBind();
                    userBox.DisplayValue= userBox.Value= string.Empty;
                };
            }
            #region
            var gridEditor = new DFCollectionEditor<DocFolderRole_User>(()=> Dmo.UserRoles);
           
            gridEditor.AllowDeletionFunc = () => CanSave;
            gridEditor.CanDeleteFunc = (e) => CanSave;
            // User_Name stays read-only; the permission checkboxes can be edited only with save
            // rights.
            gridEditor.IsEditableFunc = (field, user) => CanSave && field.Name != "User_Name";
            gridUser = new DFEditGrid(gridEditor);
            gridUser.DFGridSetEnabled = false;
            vPanel.Add(gridUser, new VLayoutOption(HorizontalAlign.Left));
            gridUser.Columns.Add(new DFEditGridColumn("User_Name"));
            gridUser.Columns.Add(new DFEditGridColumn<DFCheckBox>("CanAccess"));
            gridUser.Columns.Add(new DFEditGridColumn<DFCheckBox>("CanUpload"));
            gridUser.Columns.Add(new DFEditGridColumn<DFCheckBox>("CanDelete"));
            #endregion
            #endregion
        }

        public override void GetFromUI()
        {
            // The base form fields are read first, then both grids, so Dmo holds the permission
            // edits as well as the folder fields.
            base.GetFromUI();
            gridGroup.GetFromUI();
            gridUser.GetFromUI();
        }
    }
}
