/*
 * Moves per-user document folder permissions out of a packed DocFolderRoles text column on
 * Frameworks_UserProfile into DocFolderRole_User rows. Execute first looks for that column in the
 * SQL Server catalog views and returns if no row comes back. Otherwise it reads every profile row
 * through the nested OldUserRole mapping, parses its string, and inserts one row per folder pair
 * through the given context's session.
 */
using System;
using System.Collections.Generic;
using FendaVan.WebPluginFramework.Install;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WebPluginFramework;
using Forks.EnterpriseServices.DataForm;
using QUASALIA.BaseFunctions.BO;


namespace QUASALIA.BaseFunctions.BO.DataPatchs
{
    [DataPatch]
    public class ConvertOldDocFolderRole : IDataPatch
    {
        public void Execute(TransactionContext context)
        {
            var has = context.Session.ExecuteSqlScalar(@"select top 1 a.object_id from sys.all_columns a join sys.all_objects b on a.object_id = b.object_id
where b.name = 'Frameworks_UserProfile' and a.name = 'DocFolderRoles'
");
            if(has == null)
                return;

            var query = new DmoQuery(typeof(OldUserRole));
            var list = context.Session.ExecuteList(query);
            foreach(OldUserRole o in list)
            {
                foreach(var item in o.ParseRole())
                {
                    var r = new DocFolderRole_User();
                    r.User_ID = o.UserID;
                    r.DocFolder_ID = item.Key;
                    r.Role = item.Value;
                    context.Session.Insert(r);
                }
            }
        }

        [DFClass]
        [MapToTable("Frameworks_UserProfile")]
        class OldUserRole
        {
            public long UserID { get; set; }
            public string DocFolderRoles { get; set; }


            public Dictionary<long, int> ParseRole()
            {
                var dic = new Dictionary<long, int>();
                Parse(DocFolderRoles, dic);
                return dic;
            }

            /// <summary>
            /// Entries are separated by '|' and each one splits on ':' into a folder ID and a role
            /// integer, so '5:3|7:1' gives 5→3 and 7→1. A malformed or empty entry, or a folder ID
            /// repeated within one string, throws, and the exception leaves Execute.
            /// </summary>
            static void Parse(string roles, Dictionary<long, int> dic)
            {
                if (string.IsNullOrEmpty(roles))
                    return;
                var strings = roles.Split('|');
                foreach (var str in strings)
                {
                    var ss = str.Split(':');
                    long docFolderId = Int64.Parse(ss[0]);
                    int role = int.Parse(ss[1]);

                    dic.Add(docFolderId, role);
                }
            }
        }
    }
}
