/*
 * Renders one stored bill for printing: loads it by the ID query parameter, rebuilds its sheet
 * from the stored template text, restores the saved values and shows them in a SheetViewer, the
 * same load path as SheetBillEdit's first request.
 */
namespace FendaVan.Web.Pages.Sheet_.SheetBill_
{
    using QUASALIA.BaseFunctions.BL;
    using QUASALIA.BaseFunctions.BO;
    using Forks.EnterpriseServices.BusinessInterfaces;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using FendaVan.WebControls2;

    internal class SheetBillPrint : PrintPageBase
    {
        protected override void InitForm(HtmlForm form)
        {
            var bl = BIFactory.Create<ISheetBillBL>();
            var dmo = bl.Load(long.Parse(Request.QueryString["ID"]));
            SheetViewer viewer = new SheetViewer();
            var sheet = Forks.EnterpriseServices.Calc.Sheet.FromTemplate(dmo.TemplateText);

            sheet.RestoreValues(new StringReader(dmo.Result));
            viewer.Sheet = sheet;
            form.Controls.Add(viewer);
        }
    }
}
