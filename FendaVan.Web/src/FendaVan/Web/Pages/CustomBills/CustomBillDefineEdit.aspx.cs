/*
 * The edit page for a custom bill definition, with a name, a remark and a 640 by 480 HTML editor.
 * The editor is not bound through dFContainer, so GetFromUI and AppToUI copy Html between it and
 * Dmo after calling the base method. On the way in, the text first passes through
 * StringUtil.DoCustomHtmlMark. On the way out, the editor becomes read-only whenever JudgeCanSave
 * is false.
 */
using QUASALIA.BaseFunctions.BO;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WebControls2;
using System.Web.UI.WebControls;
using System.Web.UI;
using Forks.EnterpriseServices.BusinessInterfaces;
using QUASALIA.BaseFunctions.BL;
using FendaVan.WPFFrameworks.Utils;
using System.Web.UI.HtmlControls;

namespace FendaVan.Web.Pages.CustomBills
{
    class CustomBillDefineEdit : BaseInfoEditPage<CustomBillDefine, ICustomBillDefineBL>
    {
		private FendaVan.Web.Pages.WebControls.HtmlEditor htmlInput;

		protected override void BuildBody(HtmlForm form)
		{
			VLayoutPanel vPanel = new VLayoutPanel();
			// Rows 0 to 2 are filled: name, remark and HTML.
			TableLayoutPanel table = new TableLayoutPanel(2, 5);
			table.Add(0, 1, 0, 1, dFContainer.CreateLabelFor("Name", 2));
			table.Add(1, 2, 0, 1, dFContainer.Add(new DFTextBox(), "Name"), new TableLayoutOption(Unit.Pixel(650))).Width = Unit.Pixel(500);
			table.Add(0, 1, 1, 2, dFContainer.CreateLabelFor("Remark", 2));
			table.Add(1, 2, 1, 2, dFContainer.Add(new DFTextBox(), "Remark")).Width = Unit.Pixel(500);

			htmlInput = new FendaVan.Web.Pages.WebControls.HtmlEditor();
			htmlInput.ID = "Html";
			htmlInput.Width = Unit.Pixel(640); htmlInput.Height = Unit.Pixel(480);
			table.Add(0, 1, 2, 3, dFContainer.CreateLabelFor("Html", 2), new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top));
			table.Add(1, 2, 2, 3, htmlInput);

			vPanel.Add(table, new VLayoutOption(HorizontalAlign.Center));
			form.Controls.Add(vPanel);
		}

		public override void GetFromUI()
		{
			base.GetFromUI();
			// The converted text is written back into the editor as well, so the editor and
			// Dmo.Html hold the same converted value.
			htmlInput.Text = StringUtil.DoCustomHtmlMark(htmlInput.Text);
			Dmo.Html = htmlInput.Text;
		}
		public override void AppToUI()
		{
			base.AppToUI();
			htmlInput.Text = Dmo.Html;
            // The editor is read-only exactly when JudgeCanSave is false.
            htmlInput.ReadOnly = JudgeCanSave == false;
		}
    }
}
