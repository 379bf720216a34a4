/*
 * Stores and reads per-folder access roles for document folders, held as integer bit flags in two
 * link tables, one keyed by user and one keyed by group. GetRole merges a user's own flags with
 * the flags of every group that has the user as a member, so the effective role is the OR of all
 * matching rows. The Get…DefinedRoles methods return one merged entry per folder for a single user
 * or group. The matching Set… methods replace that owner's whole set: they delete its existing
 * rows, then insert one row per folder with a positive role.
 */
using System;
using System.Collections.Generic;

using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Security;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WPFFrameworks.Utils;
using QUASALIA.BaseFunctions.BO;

namespace QUASALIA.BaseFunctions.BL
{
    [BusinessInterface(typeof(DocFolderBL))]
    public interface IDocFolderBL : ITreeBaseInfoBL<DocFolder>
    {
        //获取文件夹角色定义
        [Log(Disabled = true)]
        DocFolderRole GetRole(long folderID, long userID);
        //获取用户定义的文件夹角色
        [Log(Disabled = true)]
        Dictionary<long, DocFolderRole> GetUserDefinedRoles(long userID);
        //设置用户角色
        [Log(Disabled = true)]
        void SetUserRoles(long userID, Dictionary<long, DocFolderRole> dic);
        //获取组定义的文件夹角色
        [Log(Disabled = true)]
        Dictionary<long, DocFolderRole> GetGroupDefinedRoles(long groupID);
        //设置组角色
        [Log(Disabled = true)]
        void SetGroupRoles(long groupID, Dictionary<long, DocFolderRole> dic);
    }

    public partial class DocFolderBL : TreeBaseInfoBL<DocFolder>, IDocFolderBL
    {
        /// <summary>
        /// Builds two queries, one for the user's direct rows and one for group rows reached
        /// through group membership, unions them, and ORs every returned Role. Example: a direct
        /// row of 1 and a group row of 4 give 5, and no rows at all give Role 0.
        /// </summary>
        public DocFolderRole GetRole(long folderID, long userID)
        {
            //用户角色
            DQueryDom query = new DQueryDom(new JoinAlias(typeof(DocFolderRole_User)));
            query.Columns.Add(DQSelectColumn.Field("Role"));
            query.Where.Conditions.Add(DQCondition.EQ("DocFolder_ID", folderID));
            query.Where.Conditions.Add(DQCondition.EQ("User_ID", userID));
            //角色组
            DQueryDom query2 = new DQueryDom(new JoinAlias(typeof(DocFolderRole_Group)));
            query2.Columns.Add(DQSelectColumn.Field("Role"));
            query2.Where.Conditions.Add(DQCondition.EQ("DocFolder_ID", folderID));
            // c1 is the group-role table being queried; g1 joins it to the group and g2 joins the
            // group to its members.
            JoinAlias c1 = query2.From.RootSource.Alias;
            JoinAlias g1 = new JoinAlias(typeof(FendaVan.WebPluginFramework.Security.Group));
            JoinAlias g2 = new JoinAlias(typeof(FendaVan.WebPluginFramework.Security.GroupUser));
            query2.From.AddJoin(Forks.EnterpriseServices.SqlDoms.JoinType.LEFT, new DQDmoSource(g1), DQCondition.EQ(g1, "ID", c1, "Group_ID"));
            query2.From.AddJoin(Forks.EnterpriseServices.SqlDoms.JoinType.LEFT, new DQDmoSource(g2), DQCondition.EQ(g2, "Group_ID", g1, "ID"));
            // Although both joins are LEFT, this condition keeps only group rows whose group has
            // the given user as a member.
            query2.Where.Conditions.Add(DQCondition.EQ(g2, "User_ID", userID));
            //并集
            query.UnionNext.Select = query2;
            //结果
            Int32 r = 0;
            using (IDQDataReader rdr = Session.ExecuteReader(query))
            {
                while (rdr.Read())
                {
                    // Overlapping flags from several rows do not change the result, since ORing
                    // the same flag twice leaves it as it was.
                    r |= (Int32)rdr[0];
                }
            }

            return new DocFolderRole() { Role = r };
        }

        /// <summary>
        /// Returns only the user's direct rows, not those inherited through groups; several rows
        /// for the same folder are merged with OR into one entry.
        /// </summary>
        public Dictionary<long, DocFolderRole> GetUserDefinedRoles(long userID)
        {
            Dictionary<long, DocFolderRole> r = new Dictionary<long, DocFolderRole>();
            DQueryDom query = new DQueryDom(new JoinAlias(typeof(DocFolderRole_User)));
            query.Where.Conditions.Add(DQCondition.EQ("User_ID", userID));
            query.Columns.Add(DQSelectColumn.Field("DocFolder_ID"));
            query.Columns.Add(DQSelectColumn.Field("Role"));
            using (IDQDataReader rdr = Session.ExecuteReader(query))
            {
                while (rdr.Read())
                {
                    long key = (long)rdr[0];
                    int role = (int)rdr[1];
                    if (!r.ContainsKey(key))
                    {
                        r.Add(key, new DocFolderRole() { Role = role });
                    }
                    else
                    {
                        r[key].Role |= role;
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Replaces rather than merges. The delete runs first, so afterwards only the entries in
        /// dic remain, and a folder absent from dic or with a Role of zero or less ends up with no
        /// row for this user. Deleting after the inserts would wipe out the new rows.
        /// </summary>
        public void SetUserRoles(long userID, Dictionary<long, DocFolderRole> dic)
        {
            //删除该用户的角色
            DQDeleteDom dqd = new DQDeleteDom(typeof(DocFolderRole_User));
            dqd.Where.Conditions.Add(DQCondition.EQ("User_ID", userID));
            Session.ExecuteNonQuery(dqd);
            //添加该用户的角色
            foreach (KeyValuePair<long, DocFolderRole> kvp in dic)
            {
                if (kvp.Value.Role > 0)
                {
                    DocFolderRole_User role = new DocFolderRole_User()
                        {
                            User_ID = userID,
                            DocFolder_ID = kvp.Key,
                            Role = kvp.Value.Role
                        };
                    Session.Insert(role);
                }
            }
        }

        /// <summary>
        /// Same merging as GetUserDefinedRoles, but over the group table and keyed by Group_ID.
        /// </summary>
        public Dictionary<long, DocFolderRole> GetGroupDefinedRoles(long groupID)
        {
            Dictionary<long, DocFolderRole> r = new Dictionary<long, DocFolderRole>();
            DQueryDom query = new DQueryDom(new JoinAlias(typeof(DocFolderRole_Group)));
            query.Where.Conditions.Add(DQCondition.EQ("Group_ID", groupID));
            query.Columns.Add(DQSelectColumn.Field("DocFolder_ID"));
            query.Columns.Add(DQSelectColumn.Field("Role"));
            using (IDQDataReader rdr = Session.ExecuteReader(query))
            {
                while (rdr.Read())
                {
                    long key = (long)rdr[0];
                    int role = (int)rdr[1];
                    if (!r.ContainsKey(key))
                    {
                        r.Add(key, new DocFolderRole() { Role = role });
                    }
                    else
                    {
                        r[key].Role |= role;
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Same replace-all pattern as SetUserRoles, for one group: its rows are deleted, then a
        /// row is inserted for each folder whose Role is above zero.
        /// </summary>
        public void SetGroupRoles(long groupID, Dictionary<long, DocFolderRole> dic)
        {
            //删除该组的角色
            DQDeleteDom dqd = new DQDeleteDom(typeof(DocFolderRole_Group));
            dqd.Where.Conditions.Add(DQCondition.EQ("Group_ID", groupID));
            Session.ExecuteNonQuery(dqd);
            //添加该组的角色
            foreach (KeyValuePair<long, DocFolderRole> kvp in dic)
            {
                if (kvp.Value.Role > 0)
                {
                    DocFolderRole_Group role = new DocFolderRole_Group()
                    {
                        Group_ID = groupID,
                        DocFolder_ID = kvp.Key,
                        Role = kvp.Value.Role
                    };
                    Session.Insert(role);
                }
            }
        }
    }
}
