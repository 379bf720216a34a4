/*
 * Registers the web log category business interface: the attribute binds IWebLogCategoryBL to
 * WebLogCategoryBL, which inherits its behaviour from BaseInfoBL<WebLogCategory>.
 */
using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Security;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WPFFrameworks.Utils;
using QUASALIA.BaseFunctions.BO;

namespace QUASALIA.BaseFunctions.BL
{
    [BusinessInterface(typeof(WebLogCategoryBL))]
    public interface IWebLogCategoryBL : IBaseInfoBL<WebLogCategory>
    {
    }

    public partial class WebLogCategoryBL : BaseInfoBL<WebLogCategory>, IWebLogCategoryBL
    {
    }
}
