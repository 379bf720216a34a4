/*
 * Builds the bulletin edit form on top of the generic bill edit page: an organization choice box,
 * a subject text box, an HTML editor for the content and a footer with the creator, last modifier
 * and checker names. Fields added through dFContainer are bound by the base class. The HTML editor
 * is not added that way, so GetFromUI and AppToUI copy Content between it and Dmo themselves, each
 * after calling the base method. CreateButtonGroup takes the base buttons and drops the preview,
 * print and report-select actions.
 */
using System.Collections.Generic;
using System.Web.UI;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.BusinessInterfaces;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FendaVan.WebControls2;

namespace FendaVan.Web.Pages.Bulletin_
{
    class BulletinEdit : BillEditPage<Bulletin, IBulletinBL>
    {
		private FendaVan.Web.Pages.WebControls.HtmlEditor contentInput;

        protected override void BuildBillBody(VLayoutPanel vPanel)
		{
			// j is the current row. Each label is placed at rows j to j+1, and the control beside
			// it uses ++j, so a label and its input share one row and j then moves down by one.
			int j;                                   //行号
			// The Add calls below fill columns 0 and 1 of rows 0 to 3: organization, subject,
			// content and a trailing empty cell.
			FendaVan.WebControls2.TableLayoutPanel table = new FendaVan.WebControls2.TableLayoutPanel(2, 4);
			vPanel.Add(table);
			j = 0;
			#region //控件初始化
			int labelColspan = 2;
			int txtWidth = 500;

            TableLayoutOption lcolumnOption = new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top) { Wrap = true };


            // Label and input pairs go in columns 0 and 1 of the same row.
            table.Add(0, 1, j, j + 1, dFContainer.CreateLabelFor("Organization_ID", labelColspan), lcolumnOption);
            DFChoiceBox organizationBox = FendaVan.Web.Pages.Utils.InputCreator.DFChoiceBox("授权机构", "Organization_TreeName");
            organizationBox.EnableTopItem = true;
            table.Add(1, 2, j, ++j, dFContainer.Add(organizationBox, "Organization_ID"));

			table.Add(0, 1, j, j + 1, dFContainer.CreateLabelFor("Subject", labelColspan), lcolumnOption);
			table.Add(1, 2, j, ++j, dFContainer.Add(new DFTextBox(), "Subject"), lcolumnOption).Width = (Unit)txtWidth;

			table.Add(0, 1, j, j + 1, dFContainer.CreateLabelFor("Content", labelColspan), lcolumnOption);
			// The editor is not registered in dFContainer, so no automatic binding reaches it;
			// GetFromUI and AppToUI move its text.
			contentInput = new FendaVan.Web.Pages.WebControls.HtmlEditor();
			contentInput.ID = "ContentInput";
			table.Add(1, 2, j, ++j, contentInput, lcolumnOption);
			//lastCell is hold temporarily so that two hyperlinks' coordinate be the same and make them aligned
			Panel lastCell = table.Add(1, 2, j, ++j, new Panel());
			// Uses the same 500-pixel width as the subject box.
			lastCell.Width = Unit.Pixel(txtWidth);
			#endregion
		}

        public override void GetFromUI()
        {
            base.GetFromUI();
            // Runs after the base copy so that Content comes from the editor, which the base
            // binding does not cover.
            Dmo.Content = this.contentInput.Text;
        }

        public override void AppToUI()
        {
            base.AppToUI();
            this.contentInput.Text = Dmo.Content;
            // The editor is left editable here whatever the bill state.
            this.contentInput.ReadOnly = false;
        }

        protected override ButtonGroup CreateButtonGroup()
        {
            ButtonGroup bg = base.CreateButtonGroup();
            #region //调整动作按钮
            // Matches are gathered first and removed in a second loop, so bg.Actions is not
            // changed while it is being enumerated.
            List<IAction> removeList = new List<IAction>();
            foreach (IAction act in bg.Actions)
            {
                if (act is FendaVan.Web.Pages.Actions.PreviewAction || act is FendaVan.Web.Pages.Actions.PrintAction || act is BillReportSelectAction)
                {
                    removeList.Add(act);
                }
            }

            foreach (IAction act in removeList)
            {
                bg.Actions.Remove(act);
            }
            #endregion
            return bg;
        }
        protected override void BuildBillFooterInfo(VLayoutPanel vPanel)
        {
            // Each name is bound through dFContainer as a fixed 80-pixel value label, preceded by
            // its literal caption.
            HLayoutPanel panel = new HLayoutPanel
            {
				new System.Web.UI.LiteralControl("创建人:"),
				dFContainer.Add(new DFValueLabel() { Width = Unit.Pixel(80)}, "CreateUser_Name"),
				new System.Web.UI.LiteralControl("最后修改人:"),
				dFContainer.Add(new DFValueLabel() { Width = Unit.Pixel(80)}, "ModifyUser_Name"),
				new System.Web.UI.LiteralControl("审核人:"),
				dFContainer.Add(new DFValueLabel() { Width = Unit.Pixel(80)}, "CheckUser_Name"),
            };
            vPanel.Add(panel, new VLayoutOption(HorizontalAlign.Center));
        }
    }
}
