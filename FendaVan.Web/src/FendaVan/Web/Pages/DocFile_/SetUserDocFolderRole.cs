/*
 * Page for granting document-folder permissions either to a user group or to a single user; the
 * Group query parameter picks the mode. Picking an entry in the ChoiceBox posts back and loads
 * that target's saved permissions into the DocFolderRoleEditor. Save sends the editor's full
 * folder-to-permission dictionary to the matching IDocFolderBL setter. A button links to the same
 * page in the other mode.
 */
using System;
using QUASALIA.BaseFunctions.BL;
using FendaVan.WebControls2;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using QUASALIA.BaseFunctions.BO;
using System.Web.UI.WebControls;

namespace FendaVan.Web.Pages.DocFile_
{
    class SetUserDocFolderRole: AppBasePage
    {
         
        private ChoiceBox selectUser;
        
        private DocFolderRoleEditor roleEditor;
        private bool isGroup;
        private string targetName = "";

        /// <summary>
        /// Static, so a single IDocFolderBL instance is created for the type and shared by every
        /// request.
        /// </summary>
        private static QUASALIA.BaseFunctions.BL.IDocFolderBL bl =
            Forks.EnterpriseServices.BusinessInterfaces.BIFactory.Create<QUASALIA.BaseFunctions.BL.IDocFolderBL>();

        protected override void InitForm(HtmlForm form)
        {
            // Any value other than "0", including a missing parameter, selects group mode; only
            // "?Group=0" selects single users.
            isGroup = (Request.QueryString["Group"] != "0");
            targetName = isGroup ? "用户组" : "用户";
            form.Controls.Add(new LiteralControl("<h1>文档目录" + targetName + "授权</h1>"));

            TableLayoutPanel table = new TableLayoutPanel(3, 3);
            form.Controls.Add(table);

            // In group mode this links to "?Group=0"; in user mode it links to the bare URL, which
            // means group mode.
            RedirectTSButton btnToOther = new RedirectTSButton(isGroup ? "=>用户授权" : "=>用户组授权", "SetUserDocFolderRole.aspx" + (isGroup?"?Group=0":""));
            table.Add<RedirectTSButton>(2, 3, 0, 1, btnToOther);

            table.Add<SimpleLabel>(0, 1, 0, 1, new SimpleLabel("请选择" + targetName));
            selectUser = new ChoiceBox(isGroup ? "Wpf_Groups" : "未停用的操作员");
            selectUser.AutoPostBack = true;
            // The handler reads roleEditor, which is assigned further down in InitForm; it works
            // because the handler runs only later, when the selection changes on a postback.
            selectUser.SelectedValueChanged += delegate(object sender, EventArgs e)
            {
                // An empty selection leaves the editor's check boxes unchanged.
                if (selectUser.IsEmpty)
                {
                    return;
                }
                long val = Convert.ToInt64(selectUser.Value);
                if (isGroup)
                {
                    roleEditor.SetRoles(bl.GetGroupDefinedRoles(val));
                }
                else
                {
                    roleEditor.SetRoles(bl.GetUserDefinedRoles(val));
                }
            };
            selectUser.EnableInputArgument = true;
            selectUser.Width = Unit.Pixel(200);
            table.Add<ChoiceBox>(1, 2, 0, 1, selectUser);

            table
                .Add<SimpleLabel>(0, 1, 1, 2, new SimpleLabel("权限", 4)
                , new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top));
            roleEditor = new DocFolderRoleEditor();
            table.Add<DocFolderRoleEditor>(1, 2, 1, 2, roleEditor);

            TSButton btnSave = new TSButton("保存");
            table.Add<TSButton>(1, 2, 2, 3, btnSave);

            btnSave.Click += delegate(object sender, EventArgs e)
            {
                // Without a selected target nothing is saved, and an exception is raised.
                if (string.IsNullOrEmpty(selectUser.Value))
                {
                    throw new Exception("请选择用户");
                }
                long val = Convert.ToInt64(selectUser.Value);
                if (isGroup)
                {
                    // GetRoles returns an entry for every folder, cleared ones included, so the
                    // setter gets the complete permission set for the target.
                    bl.SetGroupRoles(val, roleEditor.GetRoles());
                }
                else
                {
                    bl.SetUserRoles(val, roleEditor.GetRoles());
                }
                AspUtil.Alert(this, "保存成功");
            };

        }
 
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack) 
            {
                // Data-binds the editor only on the first request; on a postback its rows are
                // rebuilt from ViewState.
                roleEditor.DataBind();
            }
        }
    }
}
