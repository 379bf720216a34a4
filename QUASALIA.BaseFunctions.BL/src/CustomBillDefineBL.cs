/*
 * Registers the business interface for custom bill definitions, handled as base info: the
 * attribute binds ICustomBillDefineBL to CustomBillDefineBL, which inherits its behaviour from
 * BaseInfoBL<CustomBillDefine>.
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
    [BusinessInterface(typeof(CustomBillDefineBL))]
    public interface ICustomBillDefineBL : IBaseInfoBL<CustomBillDefine>
    {
    }

    public partial class CustomBillDefineBL : BaseInfoBL<CustomBillDefine>, ICustomBillDefineBL
    {
    }
}
