/*
 * List page for web log categories that uses the shared base list page as is.
 */
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using FendaVan.Web.Pages;
using FendaVan.WebControls2;
using FendaVan.Web.Pages.Utils;
using System.Web.UI.HtmlControls;

namespace Quasalia.Web.Pages.WebLog_
{
    class WebLogCategoryList : BaseInfoListPage<WebLogCategory, IWebLogCategoryBL>
    {
    }
}
