/*
 * Registers the bulletin bill business interface: the attribute binds IBulletinBL to BulletinBL,
 * whose empty body inherits its behaviour from BillBL<Bulletin>.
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
    [BusinessInterface(typeof(BulletinBL))]
    public interface IBulletinBL : IBillBL<Bulletin>
    {

    }
    public partial class BulletinBL : BillBL<Bulletin>, IBulletinBL
    {

    }
}
