/*
 * Registers the sheet template business interface: the attribute binds ISheetTemplateBL to
 * SheetTemplateBL, which inherits its behaviour from BaseInfoBL<SheetTemplate>.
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
    [BusinessInterface(typeof(SheetTemplateBL))]
    public interface ISheetTemplateBL : IBaseInfoBL<SheetTemplate>
    {
    }

    public partial class SheetTemplateBL : BaseInfoBL<SheetTemplate>, ISheetTemplateBL
    {
    }
}
