/*
 * Lays out the folder edit form as a two-column table of label and input rows for Name, parent
 * folder and Remark, each input bound through dFContainer to the field of the same name. The row
 * variable advances inside each input's Add call, so a label and its input share a row: Name on 0,
 * parent on 1, Remark on 2.
 */
namespace FendaVan.Web.Pages.Sheet_.SheetFolder_
{
    using QUASALIA.BaseFunctions.BL;
    using QUASALIA.BaseFunctions.BO;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using FendaVan.Web.Pages.Utils;
    using FendaVan.WebControls2;

    internal class SheetFolderEdit : BaseInfoEditPage<SheetFolder, ISheetFolderBL>
    {
        protected override void BuildBody(HtmlForm form)
        {
            TableLayoutPanel table = new TableLayoutPanel(2, 5);
            table.Align = HorizontalAlign.Center;
            form.Controls.Add(table);
            int row = 0;
            table.Add(0, 1, row, row + 1, dFContainer.CreateLabelFor("Name"));
            table.Add(1, 2, row, row = row + 1, dFContainer.Add(new DFTextBox(), "Name"), new TableLayoutOption(Unit.Pixel(300)));
            table.Add(0, 1, row, row + 1, dFContainer.CreateLabelFor("ParentID"));
            // The parent picker lists sheet folders and is bound to ParentID, the field
            // AddChildNode uses to place a folder in the tree.
            DFChoiceBox selectParent = InputCreator.DFChoiceBox("电子表单目录", "ParentTreeName");
            selectParent.EnableTopItem = true;
            table.Add(1, 2, row, row = row + 1, dFContainer.Add(selectParent, "ParentID"));
            table.Add(0, 1, row, row + 1, dFContainer.CreateLabelFor("Remark"));
            table.Add(1, 2, row, row = row + 1, dFContainer.Add(InputCreator.DFTextBoxFromRemark, "Remark"));
        }
    }
}
