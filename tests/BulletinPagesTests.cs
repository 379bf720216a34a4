/*
 * Drives the bulletin pages through signed-in Browsers from the shared Site fixture and checks the
 * rendered HTML, alerts and database rows. New saves a bulletin through the edit page and can also
 * check it, and Subjects reads subject cells back from a list, so most tests create their own
 * bulletins and then read a page. All tests of the class share one Site, so rows from other tests
 * stay in the database. Assertions therefore filter by subject or compare with counts read from
 * the database at that moment. One test changes the user's roles and puts them back in a finally
 * block.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class BulletinPagesTests : IClassFixture<Site>
    {
        readonly Site mSite;
        readonly Browser mAdmin;

        public BulletinPagesTests(Site site)
        {
            mSite = site;
            mAdmin = site.SignIn("admin");
        }

        /// <summary>Saves a new bulletin of the organization (1 总部, 2 分部, "" none) and returns its ID.</summary>
        long New(Browser b, string org, string subject, bool check = false)
        {
            var edit = b.Get("Bulletin_/BulletinEdit.aspx");
            var saved = b.Post(edit, "保存", (edit.NameAfter("权限树"), org), (edit.NameAfter("标题"), subject), ("ContentInput", "<p>" + subject + "</p>"));
            // The save answers with a redirect whose text after the first '=' is the new ID, e.g.
            // BulletinEdit.aspx?ID=12 gives 12.
            var id = long.Parse(saved.Redirect.Split('=')[1]);
            if (check)
                b.Post(b.Get("Bulletin_/BulletinEdit.aspx?ID=" + id), "审核");
            return id;
        }

        static string[] Subjects(WebPage list)
        {
            // Takes each table cell whose text, or the text of a link directly inside it, starts
            // with B, so the test subjects are all named B-...; order follows the page.
            return Regex.Matches(list.Html, @"<td>(?:<a [^>]*>)?(B[^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void EditSavesChecksAndFollowsTheRights()
        {
            var id = New(mAdmin, "2", "B-edit");
            var page = mAdmin.Get("Bulletin_/BulletinEdit.aspx?ID=" + id);
            // The organization list keeps 2 selected, and the content comes back HTML-encoded
            // inside the textarea.
            Assert.Contains("value='2' selected", page.Html);
            Assert.Contains("value=\"B-edit\"", page.Html);
            Assert.Contains("&lt;p&gt;B-edit&lt;/p&gt;</textarea>", page.Html);
            Assert.Contains("创建人: admin", Regex.Replace(page.Text, @"\s+", " "));
            // The edit page of a bulletin that isn't yet checked offers none of the preview, print
            // or report buttons.
            Assert.DoesNotContain("value=\"预览\"", page.Html);
            Assert.DoesNotContain("value=\"打印\"", page.Html);
            Assert.DoesNotContain("value=\"报表\"", page.Html);

            Assert.Equal("审核成功", mAdmin.Post(page, "审核").Alert);
            // After 审核 the row reads BillState 1, checker ID 1 and a set CheckDate; the third part
            // is a comparison, which SQLite gives as 1.
            Assert.Equal("1|1|1", mSite.Sql($"SELECT BillState || '|' || CheckUser_ID || '|' || (CheckDate IS NOT NULL) FROM Frameworks_Bulletin WHERE ID = {id}"));

            // An empty subject is refused with an alert, so the row count read before the post
            // must not change.
            var count = mSite.Sql("SELECT COUNT(*) FROM Frameworks_Bulletin");
            var edit = mAdmin.Get("Bulletin_/BulletinEdit.aspx");
            Assert.Equal("标题不能为空", mAdmin.Post(edit, "保存", (edit.NameAfter("标题"), ""), ("ContentInput", "x")).Alert);
            Assert.Equal(count, mSite.Sql("SELECT COUNT(*) FROM Frameworks_Bulletin"));

            // Even on a bulletin the user created itself, the user is not offered the 审核 button.
            var user = mSite.SignIn("user");
            var own = New(user, "2", "B-user");
            Assert.DoesNotContain("value=\"审核\"", user.Get("Bulletin_/BulletinEdit.aspx?ID=" + own).Html);
        }

        [Fact]
        public void ListFiltersAndKeepsToTheUsersOrganizations()
        {
            New(mAdmin, "1", "B-top");
            var sub = New(mAdmin, "2", "B-sub", check: true);
            New(mAdmin, "", "B-none");
            var list = mAdmin.Get("Bulletin_/BulletinList.aspx");
            Assert.Contains($"href='BulletinEdit.aspx?ID={sub}'", list.Html);
            // The 标题 and 发布人 filters match part of the text, as B-s and adm show; state 1 keeps
            // checked bulletins, which leaves out the unchecked B-top.
            Assert.Equal(new[] { "B-sub" }, Subjects(mAdmin.Post(list, "查询", (list.NameAfter("标题"), "B-s"))));
            Assert.Equal(new[] { "B-sub" }, Subjects(mAdmin.Post(list, "查询", (list.NameAfter("ID"), sub.ToString()))));
            Assert.DoesNotContain("B-top", Subjects(mAdmin.Post(list, "查询", (list.NameAfter("单据状态"), "1"))));
            Assert.Contains("B-none", Subjects(mAdmin.Post(list, "查询", (list.NameAfter("发布人"), "adm"))));
            // No test checks a bulletin as user, so the checker filter gives an empty list.
            Assert.Empty(Subjects(mAdmin.Post(list, "查询", (list.NameAfter("审核人"), "user"))));

            // The user sees bulletins of organization 2 and of no organization, but not those of
            // organization 1.
            var seen = Subjects(mSite.SignIn("user").Get("Bulletin_/BulletinList.aspx"));
            Assert.Contains("B-sub", seen);
            Assert.Contains("B-none", seen);
            Assert.DoesNotContain("B-top", seen);
        }

        [Fact]
        public void ViewShowsTheBulletinToAUser()
        {
            var id = New(mAdmin, "2", "B-view", check: true);
            var view = mSite.SignIn("user").Get("Bulletin_/BulletinView.aspx?ID=" + id);
            Assert.Contains("<h1 class='pagetitle'>公告:B-view</h1>", view.Html);
            // The content reaches the page in a hidden field with only '<' encoded.
            Assert.Contains("name=\"hiddenContent\" id=\"hiddenContent\" value=\"&lt;p>B-view&lt;/p>\"", view.Html);
            Assert.Matches(@"发布人\s+admin\s+创建日期\s+\d{4}-\d\d-\d\d [\d:]+\s+审核日期\s+\d{4}", view.Text);
        }

        [Fact]
        public void PublishedListShowsCheckedBulletinsNewestFirst()
        {
            New(mAdmin, "2", "B-unchecked");
            New(mAdmin, "1", "B-pub-top", check: true);
            New(mAdmin, "2", "B-pub-1", check: true);
            New(mAdmin, "", "B-pub-2", check: true);
            // Other tests add checked bulletins too, so only this test's subjects are kept; the
            // expected order is newest first, and the unchecked one is absent.
            var published = Subjects(mAdmin.Get("Bulletin_/PublishedBulletinList.aspx")).Where(s => s.StartsWith("B-pub") || s == "B-unchecked").ToArray();
            Assert.Equal(new[] { "B-pub-2", "B-pub-1", "B-pub-top" }, published);
            Assert.DoesNotContain("B-pub-top", Subjects(mSite.SignIn("user").Get("Bulletin_/PublishedBulletinList.aspx")));

            // With only the 新建 role the published list answers with a security error; the finally
            // block restores the full role list so later tests on the shared Site still reach
            // their pages.
            mSite.Sql("UPDATE WpfUser SET Roles = 'BaseFunctions.公告.新建' WHERE Name = 'user'");
            try
            {
                Assert.Contains("安全错误", mSite.SignIn("user").Get("Bulletin_/PublishedBulletinList.aspx").Text);
            }
            finally
            {
                mSite.Sql("UPDATE WpfUser SET Roles = 'BaseFunctions.公告.访问;BaseFunctions.公告.新建;BaseFunctions.问答.提问;BaseFunctions.问答.回答' WHERE Name = 'user'");
            }
        }

        [Fact]
        public void CenterPartShowsTheNewestCheckedBulletinsAndCounts()
        {
            var id = New(mAdmin, "", "B-center", check: true);
            New(mAdmin, "", "B-center-draft");
            var home = mAdmin.Get("Default.aspx");
            Assert.Contains($"<a href='Bulletin_/BulletinView.aspx?ID={id}'>B-center</a>", home.Html);
            // Counts come from the database because other tests also check bulletins; the expected
            // text has 0 for yesterday and today's count for the month, which holds while every
            // bulletin here was checked on the day the tests run.
            var all = mSite.Sql("SELECT COUNT(*) FROM Frameworks_Bulletin WHERE BillState = 1");
            var today = mSite.Sql("SELECT COUNT(*) FROM Frameworks_Bulletin WHERE CheckDate >= date('now', 'localtime')");
            Assert.Contains($"今日发布{today}条 昨日发布0条 本月发布{today}条 累计发布{all}条", home.Html);
        }
    }
}
