/*
 * Works out the current user's role on one sheet folder. On every call it loads the user profile
 * and parses its stored SheetFolderRoles text into a map from folder to role.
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
    [BusinessInterface(typeof(SheetFolderBL))]
    public interface ISheetFolderBL : ITreeBaseInfoBL<SheetFolder>
    {
        //获取当前用户对指定文件夹的角色
        SheetFolderRole GetRole(long folderID);
    }

    public partial class SheetFolderBL : TreeBaseInfoBL<SheetFolder>, ISheetFolderBL
    {
        public SheetFolderRole GetRole(long folderID)
        {
            IFrameworks_UserProfileBL bl = BIFactory.Create<IFrameworks_UserProfileBL>(BCWrapClassType.New, this);
            var up = bl.Load();
            var dic = SheetFolderRole.Parse(up.SheetFolderRoles);

            // A folder missing from the map, or mapped to null, yields a new default
            // SheetFolderRole, so callers never receive null.
            SheetFolderRole r = null;
            if (dic.ContainsKey(folderID))
            {
                r = dic[folderID];
            }

            if (r == null)
            {
                r = new SheetFolderRole();
            }

            return r;
        }
    }
}
