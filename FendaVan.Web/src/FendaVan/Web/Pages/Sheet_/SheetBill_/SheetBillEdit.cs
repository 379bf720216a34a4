/*
 * Edits one sheet bill: a record holding a sheet template's text plus the values entered into it,
 * filed under a sheet folder. MinDmoCreated resolves the folder ID, loads the folder and the
 * current user's role on it, and CheckDefaultRole and the query bar then read that role.
 * BuildBillBody lays out a template picker, an optional date-range calculation and Excel export
 * bar, and the SheetViewer; changing the template reloads the viewer from the chosen template. On
 * the first request ViewDataBind rebuilds the sheet from TemplateText and restores the stored
 * Result values, and GetFromUI writes the viewer's values back into Result.
 */
namespace FendaVan.Web.Pages.Sheet_.SheetBill_
{
    using QUASALIA.BaseFunctions.BL;
    using QUASALIA.BaseFunctions.BO;
    using Forks.EnterpriseServices.BusinessInterfaces;
    using System;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using FendaVan.Web.Pages.Actions;
    using FendaVan.WebControls2;
    using FendaVan.WebPluginFramework.Controls;

    internal class SheetBillEdit : BillEditPage<SheetBill, ISheetBillBL>
    {
        /// <summary>
        /// Set in MinDmoCreated; InitNewDmo and the New button URL both read it.
        /// </summary>
        private long sheetFolder_ID;
        private SheetFolder sheetFolder;
        /// <summary>
        /// Current user's permissions on the folder, loaded in MinDmoCreated; CheckDefaultRole and
        /// CreateViewQuery dereference it, so they rely on MinDmoCreated having run first.
        /// </summary>
        private SheetFolderRole role;
        /// <summary>
        /// Created in BuildBillBody; the template change handler, the query bar handlers,
        /// ViewDataBind and GetFromUI all read it.
        /// </summary>
        private SheetViewer viewer;

        /// <summary>
        /// Points the inherited New action at this page for the same folder, so a bill created from
        /// here gets the current folder; only the first NewAction found is changed.
        /// </summary>
        protected override ButtonGroup CreateButtonGroup()
        {
            ButtonGroup result = base.CreateButtonGroup();
            foreach (IAction act in result.Actions)
            {
                if (act is NewAction)
                {
                    ((NewAction)act).Url = "SheetBillEdit.aspx?SheetFolder_ID=" + sheetFolder_ID.ToString();
                    break;
                }
            }
            return result;
        }

        protected override void MinDmoCreated()
        {
            base.MinDmoCreated();
            var sheetFolderBL = BIFactory.Create<ISheetFolderBL>();
            if (this.IsNew)
            {
                // A new bill has no stored folder yet, so the folder comes from the SheetFolder_ID
                // query parameter; a missing or non-numeric value makes long.Parse throw.
                this.sheetFolder_ID = long.Parse(Request.QueryString["SheetFolder_ID"]);
            }
            else
            {
                this.sheetFolder_ID = MinDmo.SheetFolder_ID;
            }
            this.sheetFolder = sheetFolderBL.Load(sheetFolder_ID);
            // Stops the page when the folder no longer exists, so later members can use
            // sheetFolder without a null check.
            if (this.sheetFolder == null)
            {
                throw new Exception("电子表单目录不存在");
            }
            this.role = sheetFolderBL.GetRole(sheetFolder_ID);
        }
        /// <summary>
        /// Stamps a fresh bill with the folder resolved in MinDmoCreated, so it is saved under that
        /// folder.
        /// </summary>
        protected override void InitNewDmo(SheetBill dmo)
        {
            base.InitNewDmo(dmo);
            dmo.SheetFolder_ID = this.sheetFolder_ID;
        }

        /// <summary>
        /// Maps the standard action role names to the folder's own flags, so per-folder permissions
        /// replace the default check for New, Edit, Delete, Check, UnCheck, Lock and UnLock; any
        /// other name falls back to the base check.
        /// </summary>
        protected override bool CheckDefaultRole(string lastRoleName)
        {
            switch (lastRoleName)
            {
                case "新建":
                    return role.CanNew;
                case "编辑":
                    return role.CanEdit;
                case "删除":
                    return role.CanDelete;
                case "审核":
                    return role.CanCheck;
                case "撤销":
                    return role.CanUnCheck;
                case "锁定":
                    return role.CanLock;
                case "解锁":
                    return role.CanUnLock;
                default:
                    return base.CheckDefaultRole(lastRoleName);
            }
        }

        protected override void BuildBillBody(VLayoutPanel vPanel)
        {
            TableLayoutPanel table = new TableLayoutPanel(2, 1);
            vPanel.Add(table, new VLayoutOption(HorizontalAlign.Left));
            int row = 0;
            table.Add(0, 1, row, row + 1, new SimpleLabel("表单模板"));
            // The arguments are evaluated left to right, so row (0) is passed as the start and row
            // = row + 1 then passes 1 as the end; the picker spans row 0 to 1 and row is left at
            // 1.
            var selectTemplate = table.Add(1, 2, row, row = row + 1, dFContainer.Add(FendaVan.Web.Pages.Utils.InputCreator.DFChoiceBox("电子表单模板", "SheetTemplate_Name"), "SheetTemplate_ID"));
            // AutoPostBack posts back as soon as the template changes, so the handler below can
            // reload the viewer.
            selectTemplate.AutoPostBack = true;
            selectTemplate.SelectedValueChanged += (sender, e) =>
            {
                // A cleared selection leaves the current sheet as it is.
                if (String.IsNullOrEmpty(selectTemplate.Value))
                {
                    return;
                }
                var bl = BIFactory.Create<ISheetTemplateBL>();
                var template = bl.Load(long.Parse(selectTemplate.Value));
                // The new template's text replaces the bill's template, and Result is emptied so
                // values from the previous template are not restored onto the new one.
                this.Dmo.TemplateText = template.Text;
                this.Dmo.Result = string.Empty;
                var sheet = Forks.EnterpriseServices.Calc.Sheet.FromTemplate(this.Dmo.TemplateText);
                this.viewer.Sheet = sheet;
                this.viewer.DataBind();
            };
            // The query bar is added above the viewer; its handlers only read viewer when clicked,
            // so creating viewer afterwards is fine.
            this.CreateViewQuery(vPanel);
            viewer = new SheetViewer();
            vPanel.Add(viewer, new VLayoutOption(HorizontalAlign.Left));
            // The viewer is editable only when the page allows saving.
            viewer.ReadOnly = !CanSave;
        }

        /// <summary>
        /// Omitted entirely when the role lacks CanQuery.
        /// </summary>
        private void CreateViewQuery(VLayoutPanel vPanel)
        {
            if (!role.CanQuery)
            {
                return;
            }
            HLayoutPanel panel = new HLayoutPanel();
            vPanel.Add(panel, new VLayoutOption(HorizontalAlign.Left));
            panel.Add(new LiteralControl("表单结果:"));
            var fromDateInput = panel.Add(new DateInput());
            var endDateInput = panel.Add(new DateInput());
            endDateInput.DefaultTime = DateInputDefaultTime.Max;
            var btnQuery = panel.Add(new TSButton("计算"));
            btnQuery.Click += (sender, e) =>
            {
                var sheet = this.viewer.Sheet;
                // Sets the two sheet globals for the start and end of the range from the date
                // inputs, then ReCalc recomputes the viewer's sheet with them.
                sheet.Global["开始时间"] = fromDateInput.Value;
                sheet.Global["结束时间"] = endDateInput.Value;
                this.viewer.ReCalc();
            };

            panel.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;&nbsp;"));
            var btnSave = panel.Add(new TSButton("保存为Excel"));
            var excelExporter = panel.Add(new ExcelExporter());
            btnSave.Click += (sender, e) =>
            {
                // The exported file is named after the folder with an .xls extension.
                excelExporter.Export(this.viewer.Sheet, sheetFolder.Name + ".xls");
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ViewDataBind();
        }

        private void ViewDataBind()
        {
            // Runs only on the first request, so on postbacks stored values are not reloaded over
            // the viewer's current sheet.
            if (!IsPostBack)
            {
                // A bill without a template yet, such as a new one, keeps an empty viewer.
                if (string.IsNullOrEmpty(this.Dmo.TemplateText))
                {
                    return;
                }
                var sheet = Forks.EnterpriseServices.Calc.Sheet.FromTemplate(this.Dmo.TemplateText);
                // Result holds the text written by SaveValues in GetFromUI; RestoreValues reads it
                // back into the freshly built sheet.
                var sr = new StringReader(this.Dmo.Result);
                sheet.RestoreValues(sr);
                this.viewer.Sheet = sheet;
                this.viewer.DataBind();
            }
        }

        public override void GetFromUI()
        {
            // After the base copies the bound fields, the viewer's cell values are serialized into
            // Result, the counterpart of ViewDataBind's RestoreValues.
            base.GetFromUI();
            var sw = new StringWriter();
            this.viewer.Sheet.SaveValues(sw);
            this.Dmo.Result = sw.ToString();
        }
    }
}
