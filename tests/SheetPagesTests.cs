/*
 * Tests the sheet feature: a viewer control built from a tab-separated template, plus the folder,
 * template, rights and sheet pages driven through signed-in browsers on a shared Site fixture.
 * Template cells written [] become numbered inputs and cells in braces show computed values once
 * the sheet is recalculated. Folder rights are bit sums stored as folder:bits text in the user's
 * profile, written by Rights and read by the pages to decide links and buttons. A sheet is made by
 * choosing a template on the edit page, which renders the inputs, then posting values and
 * following the redirect.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using FendaVan.WebControls2;
using Forks.EnterpriseServices.Calc;
using Xunit;

namespace Tests
{
    public class SheetPagesTests : IClassFixture<Site>
    {
        /// <summary>
        /// Tabs split cells and the newline splits rows: two inputs in the first row, two computed
        /// cells in the second.
        /// </summary>
        const string Template = "姓名\t[]\t年龄\t[]\n开始\t{开始时间}\t结束\t{结束时间}";
        readonly Site mSite;
        readonly Browser mAdmin;

        public SheetPagesTests(Site site)
        {
            mSite = site;
            mAdmin = site.SignIn("admin");
        }

        string NewFolder(string name, string parent = "")
        {
            var edit = mAdmin.Get("Sheet_/SheetFolder_/SheetFolderEdit.aspx");
            // The new folder's ID is the text after '=' in the redirect; an empty parent makes a
            // top-level folder.
            return mAdmin.Post(edit, "保存", (edit.NameAfter("名称"), name), (edit.NameAfter("所在目录"), parent)).Redirect.Split('=')[1];
        }

        string NewTemplate(string name)
        {
            var edit = mAdmin.Get("Sheet_/SheetTemplate_/SheetTemplateEdit.aspx");
            return mAdmin.Post(edit, "保存", (edit.NameAfter("名称"), name), (edit.NameAfter("内容"), Template)).Redirect.Split('=')[1];
        }

        void Rights(string user, string roles)
        {
            // Replaces the user's whole profile row, so earlier rights on other folders are
            // dropped along with any other profile columns.
            mSite.Sql($"DELETE FROM Frameworks_UserProfile WHERE UserID = (SELECT ID FROM WpfUser WHERE Name = '{user}'); INSERT INTO Frameworks_UserProfile(UserID, SheetFolderRoles) SELECT ID, '{roles}' FROM WpfUser WHERE Name = '{user}'");
        }

        /// <summary>A new sheet of the folder on the template with the two inputs filled; the saved page.</summary>
        WebPage NewSheet(string folder, string template, string name, string age)
        {
            var edit = mAdmin.Get("Sheet_/SheetBill_/SheetBillEdit.aspx?SheetFolder_ID=" + folder);
            // Changing the template list posts back, and the page it returns holds that template's
            // inputs.
            edit = mAdmin.Change(edit, edit.NameAfter("表单模板"), template);
            // The viewer's generated name is found from its first input, whose name ends in $0.
            var viewer = Regex.Match(edit.Html, @"name='([^']+)\$0'").Groups[1].Value;
            // The save redirect is relative to the sheet folder of the site, so it is prefixed
            // before fetching the saved sheet.
            return mAdmin.Get("Sheet_/SheetBill_/" + mAdmin.Post(edit, "保存", (viewer + "$0", name), (viewer + "$1", age)).Redirect);
        }

        static string Render(SheetViewer viewer)
        {
            var w = new StringWriter();
            viewer.RenderControl(new System.Web.UI.HtmlTextWriter(w));
            return w.ToString();
        }

        [Fact]
        public void SheetReadsItsTemplateAndSavesAndRestoresItsValues()
        {
            // A trailing line break adds no extra row, as the expected HTML shows.
            var viewer = new SheetViewer { ID = "v", Sheet = Sheet.FromTemplate(Template + "\r\n") };
            Assert.Equal("<table class='sheet' border='1'><tr><td>姓名</td><td><input name='v$0' value=''/></td><td>年龄</td><td><input name='v$1' value=''/></td></tr>"
                + "<tr><td>开始</td><td></td><td>结束</td><td></td></tr></table>", Render(viewer));
            // Inputs take their values from fields named after the viewer ID plus $ and the input
            // number.
            viewer.LoadPostData("v", new System.Collections.Specialized.NameValueCollection { { "v$0", "Bob" }, { "v$1", "4<2" } });
            var saved = new StringWriter();
            viewer.Sheet.SaveValues(saved);
            // One line per input and a trailing line break, so the split ends with an empty
            // string; "4<2" is kept as typed.
            Assert.Equal(new[] { "Bob", "4<2", "" }, saved.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray());

            var copy = Sheet.FromTemplate(Template);
            // Values are restored in input order, and the value is HTML-encoded when rendered.
            copy.RestoreValues(new StringReader(saved.ToString()));
            copy.Global["开始时间"] = new System.DateTime(2026, 1, 2);
            var shown = new SheetViewer { ID = "w", Sheet = copy };
            Assert.Contains("<input name='w$1' value='4&lt;2'/>", Render(shown));
            Assert.Contains("<td>开始</td><td></td>", Render(shown));
            // Setting the global value does not change the page until ReCalc, which then fills the
            // braces cell.
            shown.ReCalc();
            Assert.Contains("<td>开始</td><td>2026-01-02</td>", Render(shown));
            // An empty reader clears the inputs.
            copy.RestoreValues(new StringReader(""));
            Assert.Contains("<input name='w$0' value=''/>", Render(new SheetViewer { ID = "w", Sheet = copy }));
        }

        [Fact]
        public void FoldersAreATreeFoundInTheList()
        {
            var top = NewFolder("sf-top");
            var child = NewFolder("sf-child", top);
            var list = mAdmin.Get("Sheet_/SheetFolder_/SheetFolderList.aspx");
            // The child is indented under its parent by two full-width spaces.
            Assert.Matches(new Regex("<td>sf-top</td>.*<td>　　sf-child</td>", RegexOptions.Singleline), list.Html);
            Assert.Contains($"SheetFolderEdit.aspx?ID={child}'>sf-child", list.Html);
            var found = mAdmin.Post(list, "查询", (list.NameAfter("名称"), "child"));
            Assert.DoesNotContain("sf-top", found.Html);
            Assert.Contains("value=\"sf-child\"", mAdmin.Get("Sheet_/SheetFolder_/SheetFolderEdit.aspx?ID=" + child).Html);
        }

        [Fact]
        public void UserRightsAreSetInTheProfile()
        {
            var folder = NewFolder("sf-rights");
            NewFolder("sf <i>mark</i>");
            var page = mAdmin.Get("Sheet_/SheetFolder_/SetUserSheetFolderRole.aspx");
            Assert.Contains("sf &lt;i&gt;mark&lt;/i&gt;</td>", page.Html);
            // Saving before a user is picked raises an alert and saves nothing.
            Assert.Equal("请选择用户", mAdmin.Post(page, "保存").Alert);
            Rights("user", folder + ":16");
            page = mAdmin.Change(page, page.NameAfter("请选择用户"), "2");
            // The folder's row is found by its hidden field carrying the folder ID.
            var row = Regex.Match(page.Html, "<tr><td><input name=\"[^\"]+\" type=\"hidden\" value=\"" + folder + "\" />.*?</tr>", RegexOptions.Singleline).Value;
            // The hidden field's own name is skipped, so box i stands for the bit 2 to the power
            // i: bit 16 is box 4.
            var boxes = Regex.Matches(row, @"name=""([^""]+)""").Cast<Match>().Skip(1).Select(m => m.Groups[1].Value).ToArray();
            Assert.Contains($"name=\"{boxes[4]}\" checked=\"checked\"", row);
            // Boxes 0, 1, 2 and 8 on with box 4 off give 1+2+4+256 = 263.
            Assert.Equal("保存成功", mAdmin.Post(page, "保存", (boxes[0], "on"), (boxes[1], "on"), (boxes[2], "on"), (boxes[4], ""), (boxes[8], "on")).Alert);
            Assert.Contains(folder + ":263", mSite.Sql("SELECT SheetFolderRoles FROM Frameworks_UserProfile WHERE UserID = 2").ToString());
        }

        [Fact]
        public void TemplateIsPreviewedSavedAndListed()
        {
            var edit = mAdmin.Get("Sheet_/SheetTemplate_/SheetTemplateEdit.aspx");
            var preview = mAdmin.Post(edit, "预览", (edit.NameAfter("名称"), "tpl"), (edit.NameAfter("摘要"), "note"), (edit.NameAfter("内容"), Template));
            Assert.Matches(@"<table class='sheet' border='1'><tr><td>姓名</td><td><input name='[^']+\$0' value=''/></td><td>年龄</td><td><input name='[^']+\$1' value=''/></td></tr><tr><td>开始</td><td></td>", preview.Html);
            var id = mAdmin.Post(preview, "保存").Redirect.Split('=')[1];
            Assert.Equal(Template, mSite.Sql("SELECT Text FROM SheetTemplate WHERE ID = " + id));
            Assert.Contains($"SheetTemplateEdit.aspx?ID={id}'>tpl</a></td><td>note</td>", mAdmin.Get("Sheet_/SheetTemplate_/SheetTemplateList.aspx").Html);
        }

        [Fact]
        public void ManageAndListFollowTheFolderRights()
        {
            var open = NewFolder("sm-open");
            var closed = NewFolder("sm <i>closed</i>", open);
            Rights("user", open + ":1");
            var user = mSite.SignIn("user");
            var tree = user.Get("Sheet_/SheetBill_/SheetBillManage.aspx");
            Assert.Contains($"href=\"SheetBillList.aspx?ID={open}\" target=\"SheetBillList\"", tree.Html);
            // With rights only on the parent, the child folder is shown in the tree but not
            // linked, and its list page refuses.
            Assert.DoesNotContain($"SheetBillList.aspx?ID={closed}", tree.Html);
            Assert.Contains(">sm &lt;i&gt;closed&lt;/i&gt;<", tree.Html);
            Assert.Contains("您没有权限访问此电子表单目录", user.Get("Sheet_/SheetBill_/SheetBillList.aspx?ID=" + closed).Text);

            // 511 sets all nine bits, so admin can create sheets in the folder.
            Rights("admin", open + ":511");
            var template = NewTemplate("sm-tpl");
            var first = NewSheet(open, template, "a", "1").Url.Split('=')[1];
            var second = NewSheet(open, template, "b", "2").Url.Split('=')[1];
            var list = user.Get("Sheet_/SheetBill_/SheetBillList.aspx?ID=" + open);
            // Bit 1 alone lists sheets but gives no add button.
            Assert.DoesNotContain("value=\"新增\"", list.Html);
            // Sheets are listed newest first, with creator and time.
            Assert.Matches(new Regex($"SheetBillEdit.aspx\\?ID={second}'>{second}</a></td><td>admin</td><td>[\\d-]+ [\\d:]+</td>.*ID={first}'", RegexOptions.Singleline), list.Html);
            Rights("user", open + ":3");
            // With bits 3 the add action opens the edit page full screen for the folder.
            Assert.Contains($"OpenFullScreen(&#39;SheetBillEdit.aspx?SheetFolder_ID={open}&amp;uid=", user.Get("Sheet_/SheetBill_/SheetBillList.aspx?ID=" + open).Html);
        }

        [Fact]
        public void SheetIsFilledSavedComputedExportedAndPrinted()
        {
            var folder = NewFolder("表单");
            Rights("admin", folder + ":511");
            var template = NewTemplate("fill-tpl");
            var edit = mAdmin.Get("Sheet_/SheetBill_/SheetBillEdit.aspx?SheetFolder_ID=" + folder);
            var count = mSite.Sql("SELECT COUNT(*) FROM SheetBill");
            // Saving without a template raises an alert naming the template field, and the count
            // shows no row was added.
            Assert.Contains("表单模板", mAdmin.Post(edit, "保存").Alert);
            Assert.Equal(count, mSite.Sql("SELECT COUNT(*) FROM SheetBill"));

            var page = NewSheet(folder, template, "Bob", "42");
            Assert.Matches(@"\$0' value='Bob'/></td><td>年龄</td><td><input name='[^']+\$1' value='42'/>", page.Html);
            // Line endings are normalized before comparing, so the stored result matches however
            // it was written.
            Assert.Equal("Bob\r\n42\r\n", mSite.Sql("SELECT Result FROM SheetBill WHERE ID = " + page.Url.Split('=')[1]).ToString().Replace("\r", "").Replace("\n", "\r\n"));

            // The two result fields are the same label's first and second match, filling the start
            // and end values; the end shows as 23:59:59 of that day.
            var computed = mAdmin.Post(page, "计算", (page.NameAfter("表单结果:"), "2026-01-01"), (page.NameAfter("表单结果:", 1), "2026-01-31"));
            Assert.Contains("<td>开始</td><td>2026-01-01</td><td>结束</td><td>2026-01-31 23:59:59</td>", computed.Html);

            var download = Excel(computed);
            // The download name is the URL-encoded folder name with .xls.
            Assert.Equal("attachment; filename=" + HttpUtility.UrlEncode("表单") + ".xls", download.Item1);
            Assert.Equal(new[] { "姓名", "Bob", "年龄", "42" }, download.Item2[0]);
            Assert.Equal(new[] { "开始", "2026-01-01", "结束", "2026-01-31 23:59:59" }, download.Item2[1]);

            var print = mAdmin.Post(page, "打印");
            Assert.EndsWith("SheetBillPrint.aspx?ID=" + page.Url.Split('=')[1], print.Url);
            Assert.Contains("value='Bob'", print.Html);
        }

        (string, string[][]) Excel(WebPage page)
        {
            // The export button's form body is posted raw, because the answer is a binary workbook
            // rather than a page.
            var r = mAdmin.Raw(page.Url, mAdmin.Body(page, "保存为Excel"), "application/x-www-form-urlencoded");
            var book = new NPOI.HSSF.UserModel.HSSFWorkbook(new MemoryStream(r.Body));
            var ws = book.GetSheetAt(0);
            // LastRowNum is zero-based, so one is added to read every row; each cell is read as a
            // string.
            return (r.Headers["Content-Disposition"], Enumerable.Range(0, ws.LastRowNum + 1)
                .Select(i => ws.GetRow(i).Cells.Select(c => c.StringCellValue).ToArray()).ToArray());
        }

        [Fact]
        public void FolderRightsDecideTheEditPagesActions()
        {
            var folder = NewFolder("sr-folder");
            Rights("admin", folder + ":511");
            var template = NewTemplate("sr-tpl");
            var id = NewSheet(folder, template, "x", "1").Url.Split('=')[1];
            var user = mSite.SignIn("user");
            string[] Actions(int bits, string state = "0")
            {
                // Each call rewrites the user's rights and the sheet's state before fetching the
                // page, so the calls do not depend on each other.
                Rights("user", folder + ":" + bits);
                mSite.Sql($"UPDATE SheetBill SET BillState = {state} WHERE ID = {id}");
                // Compute and export are left out, leaving only the buttons that change with
                // rights and state.
                return Regex.Matches(user.Get("Sheet_/SheetBill_/SheetBillEdit.aspx?ID=" + id).Html, @"type=""submit"" name=""[^""]+"" value=""([^""]+)""")
                    .Cast<Match>().Select(m => m.Groups[1].Value).Where(v => v != "计算" && v != "保存为Excel").ToArray();
            }
            // Bit 1 gives preview, print and report only.
            Assert.Equal(new[] { "预览", "打印", "报表" }, Actions(1));
            // Bits 2, 4, 8, 16 and 64 (sum 94) give new, save, delete, lock and audit.
            Assert.Equal(new[] { "新建", "保存", "删除", "锁定", "审核" }, Actions(2 + 4 + 8 + 16 + 64).Take(5).ToArray());
            // In state 1 the undo button needs bit 32; bit 16 does not give it.
            Assert.Contains("撤销", Actions(32, "1"));
            Assert.DoesNotContain("撤销", Actions(16, "1"));
            mSite.Sql($"UPDATE SheetBill SET IsLocked = 1 WHERE ID = {id}");
            // On a locked sheet unlock needs bit 128; bit 64 does not give it.
            Assert.Contains("解锁", Actions(128));
            Assert.DoesNotContain("解锁", Actions(64));
        }
    }
}
