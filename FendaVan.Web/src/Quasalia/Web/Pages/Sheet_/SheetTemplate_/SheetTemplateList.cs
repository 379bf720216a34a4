/*
 * List page for sheet templates that relies entirely on the shared base list page.
 */
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using System.Web.UI;
using FendaVan.WebControls2;

namespace Quasalia.Web.Pages.Sheet_.SheetTemplate_
{
    using System.Web.UI.HtmlControls;
    using FendaVan.Web.Pages;

    class SheetTemplateList : BaseInfoListPage<SheetTemplate, ISheetTemplateBL>
    {
    }
}
