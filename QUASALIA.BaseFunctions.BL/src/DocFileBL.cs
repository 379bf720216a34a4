/*
 * Inserts document file records through EntityBL<DocFile>, stamping each new record with the
 * current business context user's ID as its creator once the base insert hook has run.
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
    [BusinessInterface(typeof(DocFileBL))]
    public interface IDocFileBL : IEntityBL<DocFile>
    {

    }
    public partial class DocFileBL : EntityBL<DocFile>, IDocFileBL
    {
        protected override void beforeInsert(DocFile dmo)
        {
            base.beforeInsert(dmo);

            dmo.CreateUser_ID = BLContext.Current.User.ID;
        }
    }
}
