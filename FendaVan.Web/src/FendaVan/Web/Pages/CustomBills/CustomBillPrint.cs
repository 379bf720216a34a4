/*
 * Print page for a custom bill. It prints an info band with the date, department name and
 * definition name, then a band that renders the bill's stored HTML.
 */
using Forks.EnterpriseServices.DomainObjects2;
using System.Web;
using QUASALIA.BaseFunctions.BO;

using FendaVan.Web.Pages;
using FendaVan.WebControls2;
using FendaVan.WebControls2.BillReports;

namespace FendaVan.Web.Pages.CustomBills
{
    /// <summary>
    /// 单据打印界面.
    /// </summary>
    class CustomBillPrint : PrintPage<CustomBill, QUASALIA.BaseFunctions.BL.ICustomBillBL>
    {
        /// <summary>
        /// 构建打印报表.
        /// </summary>
        protected override void BuildReport(BillReport report)
        {
            DFInfoBand<CustomBill> infoBand = new DFInfoBand<CustomBill>(Dmo, 3);
            report.Bands.Add(infoBand);
            infoBand.AddField("Date");
            infoBand.AddField("Dept_Name");
            infoBand.AddField("CustomBillDefine_Name");

            // Prints ResultHtml, the editor's result text that the edit page saves, not EditHtml.
            report.Bands.Add(new HtmlBand(Dmo.ResultHtml));
        }
    }
}
