/*
 * Registers the custom bill business interface: the attribute binds ICustomBillBL to CustomBillBL,
 * whose empty body takes its behaviour from BillBL<CustomBill>.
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
    [BusinessInterface(typeof(CustomBillBL))]
    public interface ICustomBillBL : IBillBL<CustomBill>
    {
    }

    public partial class CustomBillBL : BillBL<CustomBill>, ICustomBillBL
    {
    }
}
