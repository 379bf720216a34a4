/*
 * Edit page for a sheet template, with name, remark and a multi-line template text box bound
 * through dFContainer, plus a preview area. Clicking the preview button parses the text currently
 * in the box into a sheet and binds it to a SheetViewer placed below, without saving anything.
 */
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using System.Web.UI;
using FendaVan.WebControls2;
using FendaVan.Web.Pages.Utils;

namespace FendaVan.Web.Pages.Sheet_.SheetTemplate_
{
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    class SheetTemplateEdit : BaseInfoEditPage<SheetTemplate, ISheetTemplateBL>
    {
        private SheetViewer viewer;

        protected override void BuildBody(HtmlForm form)
        {
            var layoutPanel = new TableLayoutPanel(3, 4);
            form.Controls.Add(layoutPanel);
            {
                // Each section adds a label in column 0 and an input in column 1, and the
                // ++rowStart in the input's call moves to the next row.
                int rowStart = 0;

                #region -名称-

                layoutPanel.Add(0, 1, rowStart, rowStart + 1, new SimpleLabel("名称"));
                layoutPanel.Add(1, 2, rowStart, ++rowStart,
                    dFContainer.Add(new DFTextBox(), "Name")
                );

                #endregion

                #region -摘要-

                layoutPanel.Add(0, 1, rowStart, rowStart + 1, new SimpleLabel("摘要"));
                layoutPanel.Add(1, 2, rowStart, ++rowStart,
                    dFContainer.Add(InputCreator.DFTextBoxFromRemark, "Remark")
                );

                #endregion

                #region -内容-

                // Top-aligned so the label stays beside the first line of the 300-pixel-high text
                // box.
                layoutPanel.Add(0, 1, rowStart, rowStart + 1, new SimpleLabel("内容"),
                    new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top));
                // rowStart is not advanced here, so the preview button below goes in column 2 of
                // the same row and then ends it.
                var textInput = layoutPanel.Add(1, 2, rowStart, rowStart + 1,
                    dFContainer.Add(new DFTextBox(), "Text"));
                textInput.TextMode = TextBoxMode.MultiLine;
                textInput.Width = Unit.Pixel(700);
                textInput.Height = Unit.Pixel(300);

                #endregion

                #region -预览按钮-

                var preview = new TSButton("预览");
                layoutPanel.Add(2, 3, rowStart, ++rowStart, preview,
                    new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Bottom));
                // The handler reads textInput's current text and the viewer field. viewer is only
                // assigned further down, but that happens during BuildBody, before any click can
                // be handled.
                preview.Click += (sender, e) =>
                    {
                        var sheet = Forks.EnterpriseServices.Calc.Sheet.FromTemplate(textInput.Text);
                        viewer.Sheet = sheet;
                        viewer.DataBind();
                    };

                #endregion

                #region -实验区起始位置-

                viewer = new SheetViewer()
                {
                };
                // Placed in column 1, the row under the template text box.
                layoutPanel.Add(1, 2, rowStart, ++rowStart, viewer);

                #endregion

            }
        }
    }
}
