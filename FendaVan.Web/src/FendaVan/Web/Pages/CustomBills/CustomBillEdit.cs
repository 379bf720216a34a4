/*
 * Edit page for a custom bill. The body shows date and department inputs, a bill-definition picker
 * and an HTML editor below them. Picking a definition posts back and loads that definition's HTML
 * into the editor. GetFromUI and AppToUI copy the editor's text and result text to and from the
 * bill's EditHtml and ResultHtml, each after the base class has handled the bound fields.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using FendaVan.WebControls2;
using FendaVan.Web.Pages.Utils;
using FendaVan.Web.Pages.WebControls;

namespace FendaVan.Web.Pages.CustomBills
{
    /// <summary>
    /// 单据编辑界面.
    /// </summary>
    class CustomBillEdit : BillEditPage<CustomBill, ICustomBillBL>
    {
        /// <summary>
        /// The change handler, GetFromUI and AppToUI use these controls after BuildBillBody has
        /// created them, so they are kept in fields.
        /// </summary>
        private HtmlInput htmInput;
        private DFChoiceBox choiceBox;

        /// <summary>
        /// 构建单据体界面.
        /// </summary>
        protected override void BuildBillBody(VLayoutPanel vPanel)
        {
            // Four columns by two rows. In each Add call the first pair is the column span and the
            // second the row span.
            TableLayoutPanel tableLayout = new TableLayoutPanel(4, 2);
            vPanel.Add(tableLayout);
            tableLayout.Add(0, 1, 0, 1, dFContainer.CreateLabelFor("Date", 6));
            tableLayout.Add(1, 2, 0, 1, dFContainer.Add(new DFDateInput(), "Date"), new TableLayoutOption(Unit.Pixel(160)));
            tableLayout.Add(2, 3, 0, 1, dFContainer.CreateLabelFor("Dept_ID", 2));
            DFChoiceBox deptBox = dFContainer.Add<DFChoiceBox>(InputCreator.DFChoiceBox("部门", "Dept_TreeName"), "Dept_ID");
            tableLayout.Add(3, 4, 0, 1, deptBox, new TableLayoutOption(Unit.Pixel(160)));

            tableLayout.Add(0, 1, 1, 2, dFContainer.CreateLabelFor("CustomBillDefine_ID", 6));
            choiceBox = dFContainer.Add<DFChoiceBox>(InputCreator.DFChoiceBox("自定义单类型", "CustomBillDefine_Name"), "CustomBillDefine_ID");
            // With AutoPostBack on, a new choice reaches the server at once, so the handler below
            // can fill the editor.
            choiceBox.AutoPostBack = true;
            choiceBox.SelectedValueChanged += new EventHandler(choiceBox_SelectedValueChanged);
            tableLayout.Add(1, 2, 1, 2, choiceBox);

            htmInput = new HtmlInput();
            vPanel.Add(htmInput);
        }

        void choiceBox_SelectedValueChanged(object sender, EventArgs e)
        {
            long id = Convert.ToInt64(this.choiceBox.Value);
            ICustomBillDefineBL bl = BIFactory.Create<ICustomBillDefineBL>();
            CustomBillDefine define = bl.Load(id);
            // Replaces whatever the editor held with the chosen definition's HTML, so unsaved
            // edits in it are lost.
            htmInput.Text = define.Html;
        }

        /// <summary>
        /// 界面数据转换到业务对像.
        /// </summary>
        public override void GetFromUI()
        {
            base.GetFromUI();
            Dmo.EditHtml = htmInput.Text;
            Dmo.ResultHtml = htmInput.ResultText;
        }

        /// <summary>
        /// 业务对象转换到界面.
        /// </summary>
        public override void AppToUI()
        {
            base.AppToUI();
            htmInput.Text = Dmo.EditHtml;
            htmInput.ResultText = Dmo.ResultHtml;
            // The editor is read-only whenever the page reports that the bill cannot be saved.
            htmInput.ReadOnly = !JudgeCanSave;
        }
    }
}
