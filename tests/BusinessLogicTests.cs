/*
 * Calls business-logic objects made by BIFactory against the database that DbTest provides, and
 * checks results with its User and Sql helpers. The acting user is BLContext.User; tests that
 * don't set it expect admin, as the creator and checker names show. Queued tasks take effect only
 * after the hand-over, so Queue retries adding a task and WaitFor polls for its outcome.
 * DataPatchTests passes SQL to the DbTest constructor to seed an old user-profile table, then
 * reads folder roles through the business logic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.QueueTasks;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using QUASALIA.BaseFunctions.BL;
using QUASALIA.BaseFunctions.BO;
using Xunit;

namespace Tests
{
    public class BusinessLogicTests : DbTest
    {
        /// <summary>
        /// Builds a folder-to-role map from pairs, e.g. (5, 1, 9, 4) gives folder 5 role 1 and
        /// folder 9 role 4; a repeated folder keeps its last role, and an odd count throws at the
        /// missing role.
        /// </summary>
        static Dictionary<long, DocFolderRole> Roles(params long[] folderAndRole)
        {
            var d = new Dictionary<long, DocFolderRole>();
            for (int i = 0; i < folderAndRole.Length; i += 2)
                d[folderAndRole[i]] = new DocFolderRole { Role = (int)folderAndRole[i + 1] };
            return d;
        }

        [Fact]
        public void DocFolderRoleIsTheUsersRowsOrTheRowsOfItsGroups()
        {
            var bl = BIFactory.Create<IDocFolderBL>();
            var folder = new DocFolder { Name = "f" };
            bl.Insert(folder);
            long admin = User("admin").ID, user = User("user").ID;
            bl.SetUserRoles(admin, Roles(folder.ID, 1));
            bl.SetGroupRoles(1, Roles(folder.ID, 4)); // 管理员组: admin is a member
            bl.SetGroupRoles(2, Roles(folder.ID, 2)); // 业务组: admin is not
            // Admin's own role 1 and role 4 of 管理员组 combine to 5; user has no row of its own and
            // gets role 2 from 业务组.
            Assert.Equal(5, bl.GetRole(folder.ID, admin).Role);
            Assert.Equal(2, bl.GetRole(folder.ID, user).Role);

            // Entries with role 0 are not kept: of folder → 0 and 99 → 2 only 99 remains, and a
            // group whose only role is 0 ends up with none.
            bl.SetUserRoles(admin, Roles(folder.ID, 0, 99, 2));
            Assert.Equal(new long[] { 99 }, bl.GetUserDefinedRoles(admin).Keys.ToArray());
            bl.SetGroupRoles(1, Roles(folder.ID, 0));
            Assert.Empty(bl.GetGroupDefinedRoles(1));

            // Two rows for one folder, written straight to the table, are merged on reading: roles
            // 1 and 4 give 5.
            Sql($"INSERT INTO DocFolderRole_User(ID, DocFolder_ID, Role, User_ID) VALUES (0, 7, 1, {user}), (0, 7, 4, {user})");
            Assert.Equal(5, bl.GetUserDefinedRoles(user)[7].Role);
        }

        [Fact]
        public void QuestionKeepsItsCreatorAnswersAndKeywords()
        {
            var bl = BIFactory.Create<IQuestionBL>();
            BLContext.User = User("user");
            // CreateUser_ID 42 is there to show that Insert replaces it with the acting user.
            var q = new Question { Subject = "s", CreateUser_ID = 42 };
            bl.Insert(q);
            var loaded = bl.Load(q.ID);
            Assert.Equal("user", loaded.CreateUser_Name);
            Assert.NotEqual(default(DateTime), loaded.CreateDate);
            // On insert the modify date equals the create date.
            Assert.Equal(loaded.CreateDate, loaded.ModifyDate);

            var other = new Question { Subject = "o" };
            bl.Insert(other);
            var answer = new Question_Answer { Text = "a" };
            bl.InsertAnswer(q, answer);
            Assert.Equal(1L, Sql($"SELECT COUNT(*) FROM Question_Answer WHERE Question_ID = {q.ID} AND Text = 'a'"));
            // Deleting the answer through a question it doesn't belong to leaves it in place, so
            // the count stays 1.
            bl.DeleteAnswer(other, answer.ID);
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM Question_Answer"));

            // Semicolons become spaces and the trailing empty entry is dropped: "a;b;" is stored
            // as "a b".
            bl.SetKeywords(q, "a;b;");
            Assert.Equal("a b", bl.Load(q.ID).Keywords);

            // Deleting the question removes its answers too.
            bl.Delete(q);
            Assert.Null(bl.Load(q.ID));
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Question_Answer"));
        }

        [Fact]
        public void SheetBillNeedsATemplateThatStillExists()
        {
            var bl = BIFactory.Create<ISheetBillBL>();
            // Both template checks throw a plain Exception with these messages, and neither failed
            // insert leaves a SheetBill row.
            var e = Assert.Throws<Exception>(() => bl.Insert(new SheetBill { SheetFolder_ID = 1 }));
            Assert.Equal("电子表单模板不能为空", e.Message);

            var templates = BIFactory.Create<ISheetTemplateBL>();
            var t = new SheetTemplate { Name = "t", Text = "a" };
            templates.Insert(t);
            // The template is deleted before use, so its ID points to no row.
            templates.Delete(t);
            e = Assert.Throws<Exception>(() => bl.Insert(new SheetBill { SheetFolder_ID = 1, SheetTemplate_ID = t.ID }));
            Assert.Equal("所填写的电子表单模板已不存在", e.Message);
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM SheetBill"));
        }

        [Fact]
        public void SheetFolderRoleComesFromTheSignedInUsersProfile()
        {
            // The profile holds folder:role pairs; role 259 on folder 5 grants access, new and
            // query but not edit, folder 6 has no entry, and user, who has no such profile, can't
            // access folder 5.
            BIFactory.Create<IFrameworks_UserProfileBL>().Save(new Frameworks_UserProfile { UserID = User("admin").ID, SheetFolderRoles = "5:259" });
            var bl = BIFactory.Create<ISheetFolderBL>();
            var role = bl.GetRole(5);
            Assert.True(role.CanAccess && role.CanNew && role.CanQuery);
            Assert.False(role.CanEdit);
            Assert.False(bl.GetRole(6).CanAccess);
            BLContext.User = User("user");
            Assert.False(bl.GetRole(5).CanAccess);
        }

        [Fact]
        public void DocFileRecordsTheCurrentUserAsCreator()
        {
            var bl = BIFactory.Create<IDocFileBL>();
            BLContext.User = User("user");
            // The creator given here is replaced by the acting user on insert.
            var file = new DocFile { FileName = "a.txt", DocFolder_ID = 1, CreateUser_ID = User("admin").ID, Data = new byte[] { 1 } };
            bl.Insert(file);
            Assert.Equal("user", bl.Load(file.ID).CreateUser_Name);
        }

        [Fact]
        public void BillCheckAndUnCheck()
        {
            var bl = BIFactory.Create<IBulletinBL>();
            var b = new Bulletin { Subject = "s", Content = "c" };
            bl.Insert(b);
            bl.Check(b);
            var loaded = bl.Load(b.ID);
            Assert.Equal(NameValueTemplate.单据状态.已审核, loaded.BillState);
            Assert.Equal("admin", loaded.CheckUser_Name);
            // Check records the checker and a date within the last minute; UnCheck clears both and
            // sets the state back.
            Assert.True(loaded.CheckDate > DateTime.Now.AddMinutes(-1));
            bl.UnCheck(loaded);
            loaded = bl.Load(b.ID);
            Assert.Equal(NameValueTemplate.单据状态.未审核, loaded.BillState);
            Assert.Null(loaded.CheckUser_Name);
            Assert.Null(loaded.CheckDate);
        }

        [Fact]
        public void OrganizationRightsKeepNoneOwnAndLowerOrganizations()
        {
            var bl = BIFactory.Create<IBulletinBL>();
            // One bulletin each with no organization, organization 1 and organization 2; "org" +
            // null gives plain "org".
            foreach (var org in new long?[] { null, 1, 2 })
                bl.Insert(new Bulletin { Subject = "org" + org, Content = "c", Organization_ID = org });
            // Queries all bulletins as the given user, with the organization filter added on
            // Organization_ID, and joins the subjects in ID order.
            string Seen(string user)
            {
                BLContext.User = User(user);
                var dom = new DQueryDom(new JoinAlias(typeof(Bulletin)));
                dom.Columns.Add(DQSelectColumn.Field("Subject"));
                dom.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID"));
                AuthorizeUtil.AddOrganizationAuthorising(dom, "Organization_ID");
                using (var s = Dmo.NewSession())
                using (var r = s.ExecuteReader(dom))
                {
                    var seen = new List<string>();
                    while (r.Read())
                        seen.Add((string)r[0]);
                    return string.Join(",", seen);
                }
            }
            // Admin sees all three; user sees the one without an organization and the one of
            // organization 2; with no organization of its own, user sees only the one without.
            Assert.Equal("org,org1,org2", Seen("admin"));
            Assert.Equal("org,org2", Seen("user"));
            Sql("UPDATE WpfUser SET Organization_ID = NULL WHERE Name = 'user'");
            Assert.Equal("org", Seen("user"));
        }

        /// <summary>
        /// Polls every 50 ms up to 200 times, about 10 seconds, then asserts once more, so a
        /// timeout fails the test.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done());
        }

        /// <summary>
        /// Retries a failing Add every 50 ms; on the 101st failure the filter is false and the
        /// exception reaches the test.
        /// </summary>
        static void Queue(QueueTaskBase task)
        {
            for (int i = 0; ; i++)
                try { QueueTaskService.Add(task); return; }
                catch (Exception) when (i < 100) { Thread.Sleep(50); }
        }

        [Fact]
        public void WebLogImportTaskReadsAW3CLogIntoItsCategory()
        {
            var category = new WebLogCategory { Name = "site" };
            BIFactory.Create<IWebLogCategoryBL>().Insert(category);
            var log = new StringWriter();
            // The task reports errors on standard error, redirected here to a synchronized writer
            // the test can poll; a missing file is reported with 不存在.
            Console.SetError(TextWriter.Synchronized(log));
            Queue(new WebLogImportTask(category.ID, Path.Combine(Path.GetTempPath(), "no-such-log.log")));
            WaitFor(() => log.ToString().Contains("不存在"));

            var file = Path.GetTempFileName();
            var lines = new List<string> { "#Software: test", "#Fields: date time c-ip cs-method cs-uri-stem sc-status sc-bytes time-taken" };
            for (int i = 0; i < 60; i++)
                lines.Add($"2026-12-01 08:15:{i % 60:00} 127.0.0.1 GET /p{i}.aspx 200 {(i == 7 ? "-" : (100 + i).ToString())} 15");
            File.WriteAllLines(file, lines);
            Queue(new WebLogImportTask(category.ID, file));
            // Waiting for exactly 60 rows assumes the WebLog table holds nothing else.
            WaitFor(() => (long)Sql("SELECT COUNT(*) FROM WebLog") == 60);
            Assert.Equal(60L, Sql($"SELECT COUNT(*) FROM WebLog WHERE WebLogCategory_ID = {category.ID}"));
            Assert.Equal("/p7.aspx", Sql("SELECT URIStem FROM WebLog WHERE SentBytes IS NULL"));
            Assert.Equal(159L, Sql("SELECT SentBytes FROM WebLog WHERE URIStem = '/p59.aspx'"));
            File.Delete(file);
        }
    }

    public class DataPatchTests : DbTest
    {
        /// <summary>
        /// Seeds an old-style profile table holding user 7's folder roles as the text '12:3|40:1'.
        /// </summary>
        public DataPatchTests() : base("CREATE TABLE Frameworks_UserProfile(UserID INTEGER, DocFolderRoles TEXT); INSERT INTO Frameworks_UserProfile VALUES (7, '12:3|40:1')") { }

        [Fact]
        public void ConvertOldDocFolderRoleMakesARowForEachFolder()
        {
            // The roles come back as one entry per pair of the old text: folder 12 with role 3,
            // folder 40 with role 1.
            var roles = BIFactory.Create<IDocFolderBL>().GetUserDefinedRoles(7);
            Assert.Equal(new[] { 12L, 40L }, roles.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(3, roles[12].Role);
            Assert.Equal(1, roles[40].Role);
        }
    }
}
