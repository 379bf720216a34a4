/*
 * Edits one user's per-folder sheet permissions. Picking a user posts back, loads that user's
 * profile and parses its SheetFolderRoles text into the role editor. Save loads the profile again,
 * formats the editor's roles back into that text and saves it. The role editor is bound only on
 * the first request.
 */
namespace FendaVan.Web.Pages.Sheet_.SheetFolder_
{
    using QUASALIA.BaseFunctions.BL;
    using QUASALIA.BaseFunctions.BO;
    using Forks.EnterpriseServices.BusinessInterfaces;
    using System;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using FendaVan.WebControls2;
    using FendaVan.WPFFrameworks;
    using FendaVan.WebPluginFramework.Profiles;

    internal class SetUserSheetFolderRole : AppBasePage
    {
        private ChoiceBox selectUser;
        private SheetFolderRoleEditor roleEditor;

        protected override void InitForm(HtmlForm form)
        {
            form.Controls.Add(new LiteralControl("<h1>电子表单目录授权</h1>"));
            TableLayoutPanel table = new TableLayoutPanel(2, 3);
            form.Controls.Add(table);
            table.Add(0, 1, 0, 1, new SimpleLabel("请选择用户"));
            selectUser = new ChoiceBox("未停用的操作员");
            selectUser.AutoPostBack = true;
            selectUser.SelectedValueChanged += delegate
            {
                if (String.IsNullOrEmpty(selectUser.Value))
                {
                    return;
                }
                // The selected value is the user ID; a non-numeric value makes long.Parse throw.
                long userID = long.Parse(selectUser.Value);
                var userProfileBL = BIFactory.Create<IFrameworks_UserProfileBL>();
                var profile = userProfileBL.Load(userID);
                // Roles are kept in the profile as one string; Parse and Format convert between
                // that string and the editor's roles.
                roleEditor.SetRoles(SheetFolderRole.Parse(profile.SheetFolderRoles));
            };
            selectUser.EnableInputArgument = true;
            selectUser.Width = Unit.Pixel(200);
            table.Add(1, 2, 0, 1, selectUser);
            table.Add(0, 1, 1, 2, new SimpleLabel("权限", HorizontalAlign.Right), new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top));
            roleEditor = new SheetFolderRoleEditor();
            table.Add(1, 2, 1, 2, roleEditor);
            TSButton btnSave = new TSButton("保存");
            table.Add(1, 2, 2, 3, btnSave);
            btnSave.Click += delegate
            {
                // Throwing here stops the save when no user is chosen.
                if (String.IsNullOrEmpty(selectUser.Value))
                {
                    throw new Exception("请选择用户");
                }
                var userProfileBL = BIFactory.Create<IFrameworks_UserProfileBL>();
                long userID = long.Parse(selectUser.Value);
                // The profile is loaded again instead of kept from the selection handler, since
                // the page object does not survive between postbacks.
                var profile = userProfileBL.Load(userID);
                profile.SheetFolderRoles = SheetFolderRole.Format(roleEditor.GetRoles());
                profile.UserID = userID;
                userProfileBL.Save(profile);
                AspUtil.Alert(this, "保存成功");
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The editor is bound only on the first load; postbacks keep whatever it restores
            // itself.
            if (!IsPostBack)
            {
                roleEditor.DataBind();
            }
        }
    }
}
