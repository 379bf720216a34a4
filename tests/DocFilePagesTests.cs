/*
 * Drives the document-folder and file pages through signed-in browsers against one Site fixture,
 * then checks the returned HTML, alerts, headers and rows read back with raw SQL. Helpers create
 * folders through the edit form and take each new ID from the redirect. Folder rights are written
 * straight into the role table, so a test can switch a user's rights between requests. All tests
 * of a class share the fixture's database, so each test gives its folders their own names. The
 * second class runs on a site whose seed SQL holds rights in an older profile-text form.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class DocFilePagesTests : IClassFixture<Site>
    {
        readonly Site mSite;
        readonly Browser mAdmin;

        public DocFilePagesTests(Site site)
        {
            mSite = site;
            // xUnit builds a new instance of the class for each test, but the Site fixture and its
            // data are shared, so signing in again here costs a request and sees rows left by
            // earlier tests.
            mAdmin = site.SignIn("admin");
        }

        long NewFolder(string name, long parent = 0)
        {
            var edit = mAdmin.Get("DocFile_/DocFolderEdit.aspx");
            // The ID is the text after the '=' in the redirect; a parent of 0 is posted as an
            // empty choice, which makes a top-level folder.
            return long.Parse(mAdmin.Post(edit, "保存", (edit.NameAfter("名称"), name), (edit.NameAfter("所属目录"), parent == 0 ? "" : parent.ToString())).Redirect.Split('=')[1]);
        }

        void Rights(string user, long folder, int role)
        {
            // Replaces every user row of the folder with a single row for the named user. The
            // tests show what the role values do: 1 lists files, 3 adds the upload button, 5 adds
            // delete links, and 6 is refused.
            mSite.Sql($"DELETE FROM DocFolderRole_User WHERE DocFolder_ID = {folder}; INSERT INTO DocFolderRole_User(ID, DocFolder_ID, Role, User_ID) SELECT 0, {folder}, {role}, ID FROM WpfUser WHERE Name = '{user}'");
        }

        /// <summary>The names of the check boxes in the table row that holds the text.</summary>
        static string[] Boxes(WebPage page, string text)
        {
            // The tempered pattern stops a match from running across a nested row start, so each
            // match is one row; First throws if no row holds the text.
            var row = Regex.Matches(page.Html, @"<tr>(?:(?!<tr>).)*?</tr>", RegexOptions.Singleline).Cast<Match>().First(m => m.Value.Contains(text)).Value;
            return Regex.Matches(row, @"type=""checkbox"" name=""([^""]+)""").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        WebPage Upload(Browser b, long folder, string name, string type, byte[] data, string remark = "")
        {
            // The upload dialog for the folder is fetched first, so the post carries that page's
            // form state along with the file and the remark field.
            var dialog = b.Get("DocFile_/UploadFile.aspx?ID=" + folder);
            return b.Upload(dialog, "确定", name, type, data, (dialog.NameAfter("摘要"), remark));
        }

        [Fact]
        public void FolderEditorKeepsGroupAndUserRights()
        {
            var top = NewFolder("edit-top");
            var child = NewFolder("edit-child", top);
            Assert.Equal(top, mSite.Sql("SELECT ParentID FROM DocFolder WHERE ID = " + child));
            var edit = mAdmin.Get("DocFile_/DocFolderEdit.aspx?ID=" + child);
            // Pressing the first add button with no group chosen must only raise an alert; the
            // button's field name is read from the page because it is generated.
            Assert.Equal("您没有选择用户组", mAdmin.Post(edit, null, (Regex.Match(edit.Html, @"name=""([^""]+)"" value=""新增""").Groups[1].Value, "新增")).Alert);
            var groupBox = edit.NameAfter("用户组授权");
            var userBox = edit.NameAfter("用户授权");
            // button picks the nth add button on the page: 0 adds the chosen group and 1 adds the
            // chosen user.
            WebPage Add(WebPage page, string box, string value, int button) =>
                mAdmin.Post(page, null, (box, value), (Regex.Matches(page.Html, @"name=""([^""]+)"" value=""新增""")[button].Groups[1].Value, "新增"));
            edit = Add(edit, groupBox, "1", 0);
            Assert.Equal("您没有选择用户", Add(edit, userBox, "", 1).Alert);
            edit = Add(edit, userBox, "2", 1);
            // Adding user ID 2 a second time is rejected by name with an alert, and the row list
            // stays as it was.
            Assert.Equal("不能重复添加用户:user", Add(edit, userBox, "2", 1).Alert);
            var group = Boxes(edit, "管理员组");
            var user = Boxes(edit, "<span>user</span>");
            // Each box stands for one power of two: group boxes 0 and 1 give 1+2=3, and user boxes
            // 0 and 2 give 1+4=5, which the next asserts read back.
            mAdmin.Post(edit, "保存", (group[0], "on"), (group[1], "on"), (user[0], "on"), (user[2], "on"));
            var saved = mAdmin.Get("DocFile_/DocFolderEdit.aspx?ID=" + child);
            Assert.Equal(3L, mSite.Sql("SELECT Role FROM DocFolderRole_Group WHERE Group_ID = 1 AND DocFolder_ID = " + child));
            Assert.Equal(5L, mSite.Sql("SELECT Role FROM DocFolderRole_User WHERE User_ID = 2 AND DocFolder_ID = " + child));
            // Written as count minus two equals two, so the reloaded page must hold exactly four
            // checked boxes, matching the four ticked before saving.
            Assert.Equal(2, Regex.Matches(saved.Html, "checked=\"checked\"").Count - 2);

            // The delete link is the first postback target after the user's name cell, so it
            // removes that user's row and no other.
            var delete = Regex.Match(saved.Html, @"<span>user</span>.*?__doPostBack\(&#39;([^&]+)&#39;", RegexOptions.Singleline).Groups[1].Value;
            var deleted = mAdmin.Post(saved, null, ("__EVENTTARGET", delete));
            Assert.DoesNotContain("<span>user</span>", deleted.Html);
            // Removing the row only changes the page; the role table is empty only after this
            // save.
            mAdmin.Post(deleted, "保存");
            Assert.Equal(0L, mSite.Sql("SELECT COUNT(*) FROM DocFolderRole_User WHERE DocFolder_ID = " + child));
        }

        [Fact]
        public void FolderListIsATree()
        {
            var top = NewFolder("list-top");
            var child = NewFolder("list-child", top);
            NewFolder("list-other");
            var list = mAdmin.Get("DocFile_/DocFolderList.aspx");
            // The child is listed after its parent and indented by two full-width spaces, and the
            // unrelated folder follows.
            Assert.Matches(new Regex("<td>list-top</td>.*<td>　　list-child</td>.*<td>list-other</td>", RegexOptions.Singleline), list.Html);
            Assert.Contains($"DocFolderEdit.aspx?ID={child}", list.Html);
            // The name search matches part of a name: "child" finds the child folder but not its
            // parent.
            var found = mAdmin.Post(list, "查询", (list.NameAfter("名称"), "child"));
            Assert.Contains("list-child", found.Html);
            Assert.DoesNotContain("list-top", found.Html);
        }

        [Fact]
        public void ManageLinksTheFoldersTheUserMayOpen()
        {
            var open = NewFolder("manage-open");
            var closed = NewFolder("manage <i>closed</i>", open);
            Rights("user", open, 1);
            var tree = mSite.SignIn("user").Get("DocFile_/DocFileManage.aspx");
            Assert.Contains($"href=\"DocFileList.aspx?ID={open}\" target=\"DocFileList\"", tree.Html);
            // The closed folder's name is HTML-encoded and shown in the tree, yet it gets no link
            // because the user holds rights only on its parent.
            Assert.Contains(">manage &lt;i&gt;closed&lt;/i&gt;<", tree.Html);
            Assert.DoesNotContain($"DocFileList.aspx?ID={closed}", tree.Html);
            // The list frame starts on an empty page until a folder link is followed.
            Assert.Contains("name='DocFileList' src='/web/Empty.aspx'", tree.Html);
        }

        [Fact]
        public void ListPageFollowsTheFoldersRights()
        {
            var folder = NewFolder("rights");
            Rights("admin", folder, 7);
            // Admin gets full rights (7) first so the upload succeeds and the list has a file to
            // show.
            Upload(mAdmin, folder, "r.txt", "text/plain", new byte[] { 65 });
            var user = mSite.SignIn("user");
            // Each tuple is the role, whether the upload button shows, and whether a delete link
            // shows; the file stays listed in every case.
            foreach (var (role, upload, delete) in new[] { (1, false, false), (3, true, false), (5, false, true) })
            {
                Rights("user", folder, role);
                var list = user.Get("DocFile_/DocFileList.aspx?ID=" + folder);
                Assert.Equal(upload, list.Html.Contains("value=\"上传文件\""));
                Assert.Equal(delete, list.Html.Contains(">删除</a>"));
                Assert.Contains("r.txt", list.Html);
            }
            Rights("user", folder, 6);
            // Role 6 lacks the 1 of the listing right, so the page refuses the folder outright.
            Assert.Contains("您没有权限访问此目录", user.Get("DocFile_/DocFileList.aspx?ID=" + folder).Text);
        }

        [Fact]
        public void FilesAreUploadedListedAndDeleted()
        {
            var folder = NewFolder("files");
            Rights("admin", folder, 7);
            Assert.Equal("你必须选择一个文件上传", Upload(mAdmin, folder, "", "application/octet-stream", new byte[0]).Alert);
            // 3145729 is 3 × 1024 × 1024 + 1, one byte past the limit named in the alert.
            Assert.Equal("上传文件大小不能超出3M", Upload(mAdmin, folder, "big.bin", "application/octet-stream", new byte[3145729]).Alert);
            // A good upload answers with script that closes the dialog rather than an alert.
            Assert.Contains("CloseDialog();", Upload(mAdmin, folder, "a.txt", "text/plain", Encoding.UTF8.GetBytes("hello"), "note").Html);
            Upload(mAdmin, folder, "b.png", "image/png", new byte[] { 137, 80, 78, 71, 1, 2 });
            Upload(mAdmin, folder, "c.pdf", "application/pdf", new byte[] { 1 });
            Assert.Equal("note", mSite.Sql("SELECT Remark FROM DocFile WHERE FileName = 'a.txt'"));

            var list = mAdmin.Get("DocFile_/DocFileList.aspx?ID=" + folder);
            var text = Regex.Replace(list.Text, @"\s+", " ");
            // Whitespace is collapsed first, so this checks order and columns: newest first, with
            // size, uploader, date and time, and a view link only for the PNG.
            Assert.Matches(@"c\.pdf 1 admin [\d-]+ [\d:]+ 下载 删除 b\.png 6 admin [\d-]+ [\d:]+ 下载 查看 删除 a\.txt 5 admin", text);
            Assert.Contains("value=\"上传文件\" onclick=\"var returnValue = ShowDialog(&#39;UploadFile.aspx?ID=" + folder, list.Html);

            // The first delete link in the page belongs to the newest file, c.pdf, which is why
            // the next asserts expect it gone and two files left.
            var delete = Regex.Match(list.Html, @"__doPostBack\(&#39;([^&]+)&#39;,&#39;&#39;\)"">删除").Groups[1].Value;
            var after = mAdmin.Post(list, null, ("__EVENTTARGET", delete));
            Assert.DoesNotContain("c.pdf", after.Html);
            Assert.Equal(2L, mSite.Sql("SELECT COUNT(*) FROM DocFile WHERE DocFolder_ID = " + folder));
        }

        [Fact]
        public void DownloadSendsTheFile()
        {
            var folder = NewFolder("download");
            Rights("admin", folder, 7);
            Upload(mAdmin, folder, "t.txt", "text/plain", Encoding.UTF8.GetBytes("a<b>&c 0123456789"));
            Upload(mAdmin, folder, "i.png", "image/png", new byte[] { 137, 80, 78, 71 });
            Upload(mAdmin, folder, "d.pdf", "application/pdf", new byte[] { 1 });
            string Id(string name) => mSite.Sql($"SELECT ID FROM DocFile WHERE FileName = '{name}'").ToString();

            // With Download=1 the bytes come back unchanged as an attachment named after the file.
            var attachment = mAdmin.Fetch("DocFile_/Download.aspx?Download=1&ID=" + Id("t.txt"));
            Assert.Equal("a<b>&c 0123456789", Encoding.UTF8.GetString(attachment.Body));
            Assert.Equal("attachment; filename=t.txt", attachment.Headers["Content-disposition"]);
            // Without Download an image is sent inline with its stored content type.
            var image = mAdmin.Fetch("DocFile_/Download.aspx?ID=" + Id("i.png"));
            Assert.Equal("image/png", image.Headers["Content-Type"]);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, image.Body);
            // Plain text without Download is wrapped in a textarea with its markup HTML-encoded,
            // so a<b>&c shows as text.
            Assert.Equal("<TextArea style='width:100%;height:100%'>a&lt;b&gt;&amp;c 0123456789</TextArea>", Encoding.UTF8.GetString(mAdmin.Fetch("DocFile_/Download.aspx?ID=" + Id("t.txt")).Body));
            // A PDF can be downloaded but not viewed inline.
            Assert.Contains("不能查看的文件类型", mAdmin.Get("DocFile_/Download.aspx?ID=" + Id("d.pdf")).Text);
        }

        [Fact]
        public void RangeSendsOnlyTheBytesAsked()
        {
            var folder = NewFolder("range");
            Rights("admin", folder, 7);
            Upload(mAdmin, folder, "r.txt", "text/plain", Encoding.UTF8.GetBytes("0123456789abcdefgh"));
            var url = "DocFile_/Download.aspx?Download=1&ID=" + mSite.Sql("SELECT ID FROM DocFile WHERE FileName = 'r.txt'");
            // Asking for bytes 10 to 13 of the 18-byte file gives a 206 with "abcd", the
            // characters at offsets 10 to 13.
            var part = mAdmin.Fetch(url, 10, 13);
            Assert.Equal(206, part.Status);
            Assert.Equal(("bytes 10-13/18", "abcd"), (part.Headers["Content-Range"], Encoding.UTF8.GetString(part.Body)));
            // With no end given, the range runs to the last byte: offsets 15 to 17 of 18 are
            // "fgh".
            var tail = mAdmin.Fetch(url, 15);
            Assert.Equal(("bytes 15-17/18", "fgh"), (tail.Headers["Content-Range"], Encoding.UTF8.GetString(tail.Body)));
        }

        [Fact]
        public void RightsOfAGroupOrAUserAreSetForEachFolder()
        {
            var folder = NewFolder("set-rights");
            NewFolder("set <i>mark</i>");
            var page = mAdmin.Get("DocFile_/SetUserDocFolderRole.aspx");
            Assert.Contains("set &lt;i&gt;mark&lt;/i&gt;</td>", page.Html);
            // The page links to group mode with Group=0, and group mode links back to the plain
            // page for user mode.
            Assert.Contains("location.href=&quot;SetUserDocFolderRole.aspx?Group=0&quot;", page.Html);
            Assert.Contains("location.href=&quot;SetUserDocFolderRole.aspx&quot;", mAdmin.Get("DocFile_/SetUserDocFolderRole.aspx?Group=0").Html);
            // Group 2 gets role 4 on the folder directly, so after the group is picked its box 2
            // (value 4) should come up checked.
            mSite.Sql($"INSERT INTO DocFolderRole_Group(ID, DocFolder_ID, Role, Group_ID) VALUES (0, {folder}, 4, 2)");
            page = mAdmin.Change(page, page.NameAfter("请选择用户组"), "2");
            var boxes = Boxes(page, "set-rights");
            Assert.Contains($"name=\"{boxes[2]}\" checked=\"checked\"", page.Html);
            // Ticking box 0 next to the already-checked box 2 saves 1+4=5, and the user's list
            // page then shows the file table.
            Assert.Equal("保存成功", mAdmin.Post(page, "保存", (boxes[0], "on")).Alert);
            Assert.Equal(5L, mSite.Sql($"SELECT Role FROM DocFolderRole_Group WHERE Group_ID = 2 AND DocFolder_ID = {folder}"));
            Assert.Contains("<th>文件名</th>", mSite.SignIn("user").Get("DocFile_/DocFileList.aspx?ID=" + folder).Html);
        }
    }

    /// <summary>A database whose profile row still holds the old folder rights text.</summary>
    public class OldRightsSite : Site
    {
        /// <summary>
        /// The seed SQL runs before the framework's own setup and leaves folder 12 plus one profile
        /// row holding rights in the old text form.
        /// </summary>
        public OldRightsSite() : base("CREATE TABLE DocFolder(ID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT); INSERT INTO DocFolder(ID, Name) VALUES (12, 'old');"
            + "CREATE TABLE Frameworks_UserProfile(UserID INTEGER, DocFolderRoles TEXT); INSERT INTO Frameworks_UserProfile VALUES (2, '12:3')") { }
    }

    public class OldDocFolderRightsTests : IClassFixture<OldRightsSite>
    {
        readonly OldRightsSite mSite;
        public OldDocFolderRightsTests(OldRightsSite site) { mSite = site; }

        [Fact]
        public void OldRightsBecomeFolderRightsThatTheListHonours()
        {
            // The test expects the old text to become a folder right: the upload button shows and
            // delete links do not, as with role 3.
            var list = mSite.SignIn("user").Get("DocFile_/DocFileList.aspx?ID=12");
            Assert.Contains("value=\"上传文件\"", list.Html);
            Assert.DoesNotContain(">删除</a>", list.Html);
            // Exactly one data patch row is expected after the first request.
            Assert.Equal(1L, mSite.Sql("SELECT COUNT(*) FROM Frameworks_DataPatch"));
        }
    }
}
