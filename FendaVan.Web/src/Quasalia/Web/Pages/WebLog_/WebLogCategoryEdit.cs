/*
 * Edit page for web log categories that uses the shared base edit page as is.
 */
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using FendaVan.Web.Pages;
using FendaVan.WebControls2;
using FendaVan.Web.Pages.Utils;

namespace Quasalia.Web.Pages.WebLog_
{
    class WebLogCategoryEdit : BaseInfoEditPage<WebLogCategory, IWebLogCategoryBL>
    {
    }
}
