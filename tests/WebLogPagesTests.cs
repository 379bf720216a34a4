/*
 * Tests the web-log category pages and the upload page through one shared Site fixture, signed in
 * as admin. Both tests use the same database. Each test saves its own category names and checks
 * rows with SQL, waiting in loops where the import runs in the background.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class WebLogPagesTests : IClassFixture<Site>
    {
        readonly Site mSite;
        readonly Browser mAdmin;

        public WebLogPagesTests(Site site)
        {
            mSite = site;
            mAdmin = site.SignIn("admin");
        }

        WebPage Save(WebPage edit, string name)
        {
            // Fills the field after the 名称 label and presses the 保存 button.
            return mAdmin.Post(edit, "保存", (edit.NameAfter("名称"), name));
        }

        [Fact]
        public void CategoriesAreCreatedEditedFoundLockedAndDeleted()
        {
            // An empty name is rejected by an alert, and no row is written.
            var empty = Save(mAdmin.Get("WebLog_/WebLogCategoryEdit.aspx"), "");
            Assert.Equal("名称不能为空", empty.Alert);
            Assert.Equal(0L, mSite.Sql("SELECT COUNT(*) FROM WebLogCategory"));

            // Saving answers with a script redirect relative to the WebLog_ folder. Following it
            // opens the edit page of the new row.
            var first = mAdmin.Get("WebLog_/" + Save(mAdmin.Get("WebLog_/WebLogCategoryEdit.aspx"), "iis").Redirect);
            var second = mAdmin.Get("WebLog_/" + Save(mAdmin.Get("WebLog_/WebLogCategoryEdit.aspx"), "nginx").Redirect);
            Assert.Contains("value=\"iis\"", first.Html);
            // Saving the edit page of the first category renames it to iis-log.
            mAdmin.Get("WebLog_/" + Save(first, "iis-log").Redirect);

            var list = mAdmin.Get("WebLog_/WebLogCategoryList.aspx");
            // Searching for iis finds iis-log but not nginx.
            var found = mAdmin.Post(list, "查询", (list.NameAfter("名称"), "iis"));
            Assert.Contains(">iis-log</a>", found.Html);
            Assert.DoesNotContain(">nginx</a>", found.Html);

            // The row's ID is whatever follows the last '=' in the edit page's URL.
            var id = first.Url.Split('=').Last();
            Assert.Equal("锁定成功", mAdmin.Post(first, "锁定").Alert);
            Assert.Equal(1L, mSite.Sql("SELECT IsLocked FROM WebLogCategory WHERE ID = " + id));
            var locked = mAdmin.Get(first.Url);
            // A locked category's page shows no save button.
            Assert.DoesNotContain("value=\"保存\"", locked.Html);
            mAdmin.Post(locked, "解锁");
            Assert.Equal(0L, mSite.Sql("SELECT IsLocked FROM WebLogCategory WHERE ID = " + id));

            Assert.Equal("删除成功", mAdmin.Post(second, "删除").Alert);
            Assert.Equal("iis-log", mSite.Sql("SELECT group_concat(Name) FROM WebLogCategory"));
        }

        [Fact]
        public void UploadQueuesTheImportOfAServerFile()
        {
            var page = mAdmin.Get("WebLog_/WebLogUpload.aspx");
            // Importing with no category chosen is refused with an alert.
            Assert.Equal("没有选择分类", mAdmin.Post(page, "导入").Alert);

            // The edit page is fetched twice: once to post and once for the field name.
            mAdmin.Post(mAdmin.Get("WebLog_/WebLogCategoryEdit.aspx"), "保存", (mAdmin.Get("WebLog_/WebLogCategoryEdit.aspx").NameAfter("名称"), "upload"));
            var category = mSite.Sql("SELECT ID FROM WebLogCategory WHERE Name = 'upload'").ToString();
            var files = new[] { Path.GetTempFileName(), Path.GetTempFileName() };
            // Retries every 100 ms while the answer says the import task is already queued, up to
            // 101 attempts, and returns the first other alert.
            string Import(string file, params string[] lines)
            {
                File.WriteAllLines(file, new[] { "#Fields: date time cs-method cs-uri-stem sc-status sc-bytes" }.Concat(lines));
                for (int i = 0; ; i++, Thread.Sleep(100))
                {
                    page = mAdmin.Get("WebLog_/WebLogUpload.aspx");
                    var alert = mAdmin.Post(page, "导入", (page.NameAfter("分类"), category), (page.NameAfter("服务器本地文件"), file)).Alert;
                    if (alert != "任务“Web日志导入”已在队列中" || i == 100)
                        return alert;
                }
            }
            // A file that fails on its second line leaves none of its rows for the next import.
            Assert.Equal("ok", Import(files[0], "2026-12-01 07:00:00 GET /bad 200 10", "2026-12-01 07:00:01 GET"));
            Assert.Equal("ok", Import(files[1], "2026-12-01 08:00:00 GET /a 200 10", "2026-12-01 08:00:01 GET /b 404 -"));
            // The import runs in the background, so this waits up to about 10 seconds for two
            // rows.
            for (int i = 0; i < 100 && (long)mSite.Sql("SELECT COUNT(*) FROM WebLog") < 2; i++)
                Thread.Sleep(100);
            // Only the second file's rows are left in this category.
            Assert.Equal("/a,/b", mSite.Sql("SELECT group_concat(URIStem) FROM WebLog WHERE WebLogCategory_ID = " + category));
            Array.ForEach(files, File.Delete);
        }
    }
}
