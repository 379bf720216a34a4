/*
 * Covers user-defined bill types and the bills filled from them, both through the pages of the
 * shared Site fixture and through StringUtil and HtmlInput directly. A type holds an HTML form;
 * marking names its fields cf1, cf2 and so on in order. A bill posts its values under its form
 * control's name followed by $cfN. NewType and NewBill create rows through the pages and return
 * the ID taken from the redirect, and Rows reads IDs from list links. Other tests' rows stay in
 * the shared database, so the list checks keep to their own IDs.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using FendaVan.Web.Pages.WebControls;
using FendaVan.WPFFrameworks.Utils;
using Xunit;

namespace Tests
{
    public class CustomBillPagesTests : IClassFixture<Site>
    {
        /// <summary>
        /// Three fields: an input with no name, one named age and a textarea; marking turns them
        /// into cf1, cf2 and cf3.
        /// </summary>
        const string Form = "<p>Name: <input type=\"text\"/> Age: <input type='text' name='age'/></p><textarea></textarea>";
        readonly Site mSite;
        readonly Browser mAdmin;

        public CustomBillPagesTests(Site site)
        {
            mSite = site;
            mAdmin = site.SignIn("admin");
        }

        string NewType(string name, string remark, string html = Form)
        {
            var edit = mAdmin.Get("CustomBills/CustomBillDefineEdit.aspx");
            // The ID is the redirect's text after its first '='.
            return mAdmin.Post(edit, "保存", (edit.NameAfter("名称"), name), (edit.NameAfter("备注"), remark), ("Html", html)).Redirect.Split('=')[1];
        }

        /// <summary>Saves a new bill of the type on the date, with the three fields filled, and returns its ID.</summary>
        string NewBill(string type, string date, params string[] values)
        {
            var edit = mAdmin.Get("CustomBills/CustomBillEdit.aspx");
            // Posting with __EVENTTARGET set to the type list and no button makes the postback
            // that loads the chosen type's form, whose fields must be on the page before values
            // can be posted.
            edit = mAdmin.Post(edit, null, (edit.NameAfter("日期"), date), (edit.NameAfter("部门"), "2"), (edit.NameAfter("自定义单类型"), type), ("__EVENTTARGET", edit.NameAfter("自定义单类型")));
            // Field names carry the form control's name as a prefix, found from the name ending in
            // $cf1; values needs at least three entries.
            var form = Regex.Match(edit.Html, @"name=""([^""]+)\$cf1""").Groups[1].Value;
            return mAdmin.Post(edit, "保存", (form + "$cf1", values[0]), (form + "$cf2", values[1]), (form + "$cf3", values[2])).Redirect.Split('=')[1];
        }

        static string[] Rows(WebPage list)
        {
            // Captures the ID of each Edit.aspx link, in page order.
            return Regex.Matches(list.Html, @"Edit\.aspx\?ID=(\d+)'>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void MarkingNamesEachFieldAndTheInputReadsThePostedValuesBack()
        {
            var marked = StringUtil.DoCustomHtmlMark(Form);
            // Marking puts a name attribute first in each field and drops the existing name='age';
            // a second pass changes nothing.
            Assert.Equal("<p>Name: <input name=\"cf1\" type=\"text\"/> Age: <input name=\"cf2\" type='text'/></p><textarea name=\"cf3\"></textarea>", marked);
            Assert.Equal(marked, StringUtil.DoCustomHtmlMark(marked));

            var input = new HtmlInput { ID = "h", Text = marked };
            // Posted values are read under the control ID plus $cfN; inputs get value attributes
            // with quotes encoded, the textarea gets encoded text, and ResultText shows each field
            // as a value span.
            input.LoadPostData("h", new NameValueCollection { { "h$cf1", "Bob" }, { "h$cf2", "4\"2" }, { "h$cf3", "a<b" } });
            Assert.Equal("<p>Name: <input name=\"cf1\" type=\"text\" value=\"Bob\"/> Age: <input name=\"cf2\" type='text' value=\"4&quot;2\"/></p><textarea name=\"cf3\">a&lt;b</textarea>", input.Text);
            Assert.Equal("<p>Name: <span class='value'>Bob</span> Age: <span class='value'>4&quot;2</span></p><span class='value'>a&lt;b</span>", input.ResultText);
        }

        [Fact]
        public void TypeIsSavedMarkedAndReadOnlyWhenLocked()
        {
            var edit = mAdmin.Get("CustomBills/CustomBillDefineEdit.aspx");
            var count = mSite.Sql("SELECT COUNT(*) FROM CustomBillDefine");
            // Without a name the save is refused with an alert and no row is added.
            Assert.Equal("名称不能为空", mAdmin.Post(edit, "保存", ("Html", Form)).Alert);
            Assert.Equal(count, mSite.Sql("SELECT COUNT(*) FROM CustomBillDefine"));

            var id = NewType("leave", "days off");
            var page = mAdmin.Get("CustomBills/CustomBillDefineEdit.aspx?ID=" + id);
            Assert.Contains("value=\"leave\"", page.Html);
            // The stored form is the marked one, shown HTML-encoded in the edit textarea.
            Assert.Contains("&lt;input name=&quot;cf2&quot; type=&#39;text&#39;/&gt;", page.Html);
            Assert.DoesNotContain("readonly", page.Html);
            // Locking redirects to the edit page, which then shows the form read-only and drops
            // the save button.
            var locked = mAdmin.Get(mAdmin.Post(page, "锁定").Redirect);
            Assert.Contains("style='width:640px;height:480px' readonly>", locked.Html);
            Assert.DoesNotContain("value=\"保存\"", locked.Html);
        }

        [Fact]
        public void TypeListFindsByNameAvailableLockedAndRemark()
        {
            var a = NewType("type-a", "first");
            var b = NewType("type-b", "second");
            mAdmin.Post(mAdmin.Get("CustomBills/CustomBillDefineEdit.aspx?ID=" + b), "锁定");
            // Type a is disabled through SQL and type b is locked, so the 启用 and 锁定 filters tell
            // them apart; name and remark match part of the text.
            mSite.Sql("UPDATE CustomBillDefine SET Available = 0 WHERE ID = " + a);
            var list = mAdmin.Get("CustomBills/CustomBillDefineList.aspx");
            Assert.Equal(new[] { a }, Rows(mAdmin.Post(list, "查询", (list.NameAfter("名称"), "type-a"))));
            Assert.DoesNotContain(a, Rows(mAdmin.Post(list, "查询", (list.NameAfter("启用"), "1"))));
            Assert.Contains(b, Rows(mAdmin.Post(list, "查询", (list.NameAfter("锁定"), "1"))));
            Assert.Equal(new[] { b }, Rows(mAdmin.Post(list, "查询", (list.NameAfter("备注"), "secon"))));
        }

        [Fact]
        public void BillIsFilledSavedCheckedAndPrinted()
        {
            var type = NewType("form", "");
            // Department 2 is printed as 业务部.
            var id = NewBill(type, "2026-11-30", "Bob", "42", "a<b");
            var page = mAdmin.Get("CustomBills/CustomBillEdit.aspx?ID=" + id);
            Assert.Contains("value=\"2026-11-30\"", page.Html);
            Assert.Contains("$cf1\" type=\"text\" value=\"Bob\"/>", page.Html);
            Assert.Contains("$cf3\">a&lt;b</textarea>", page.Html);
            Assert.Contains("value=\"审核\"", page.Html);
            // The 审核 button is offered to admin and not to user.
            Assert.DoesNotContain("value=\"审核\"", mSite.SignIn("user").Get("CustomBills/CustomBillEdit.aspx?ID=" + id).Html);

            var print = mAdmin.Post(page, "打印");
            Assert.EndsWith("CustomBillPrint.aspx?ID=" + id, print.Url);
            Assert.Contains("<th>日期</th><td>2026-11-30</td><th>部门</th><td>业务部</td><th>类型名称</th><td>form</td>", print.Html);
            Assert.Contains("Name: <span class='value'>Bob</span> Age: <span class='value'>42</span></p><span class='value'>a&lt;b</span>", print.Html);
            // A checkbox gets checked when the posted value equals its value: yes checks the first
            // box, and the second, posted empty, prints as an empty value span although its
            // template marks it checked.
            var boxes = NewBill(NewType("boxes", "", "<input type='checkbox' value='yes'/><input type='checkbox' value='no' checked/>"), "2026-11-30", "yes", "", "");
            Assert.Contains("$cf1\" type='checkbox' value='yes' checked=\"checked\"/><input name=\"", mAdmin.Get("CustomBills/CustomBillEdit.aspx?ID=" + boxes).Html);
            Assert.Contains("<span class='value'>yes</span><span class='value'></span>", mAdmin.Get("CustomBills/CustomBillPrint.aspx?ID=" + boxes).Html);

            // Once checked, the bill can't be saved; once locked, it offers 解锁 and no 撤销.
            mAdmin.Post(page, "审核");
            var checkedPage = mAdmin.Get(page.Url);
            Assert.DoesNotContain("value=\"保存\"", checkedPage.Html);
            mAdmin.Post(checkedPage, "锁定");
            Assert.DoesNotContain("value=\"撤销\"", mAdmin.Get(page.Url).Html);
            Assert.Contains("value=\"解锁\"", mAdmin.Get(page.Url).Html);
        }

        [Fact]
        public void BillListFindsByEachFilter()
        {
            var type = NewType("list", "");
            var early = NewBill(type, "2026-01-05", "a", "1", "");
            var late = NewBill(type, "2026-03-05", "b", "2", "");
            // Moves early's create date back to 2025 and gives it a remark and state 1, and locks
            // late, so each filter picks one of the two.
            mSite.Sql($"UPDATE CustomBill SET Remark = 'urgent', CreateDate = '2025-06-01 10:00:00.000', BillState = 1 WHERE ID = {early}");
            mSite.Sql($"UPDATE CustomBill SET IsLocked = 1 WHERE ID = {late}");
            var list = mAdmin.Get("CustomBills/CustomBillList.aspx");
            // Posts one filter, where skip chooses a later field after the label, as in a date
            // range, and keeps only early and late from the shared list.
            string[] Find(string label, string value, int skip = 0) => Rows(mAdmin.Post(list, "查询", (list.NameAfter(label, skip), value))).Where(r => r == early || r == late).ToArray();
            Assert.Equal(new[] { early }, Find("ID", early));
            Assert.Equal(new[] { early }, Find("单据状态", "1"));
            Assert.Equal(new[] { late }, Find("锁定", "1"));
            Assert.Equal(new[] { early, late }, Find("创建人", "admin"));
            Assert.Empty(Find("创建人", "user"));
            // The range 2026-01-01 to 2026-01-05 includes its end date; this check reads the whole
            // list, and the other bills in this file are dated 2026-03-05 and 2026-11-30.
            Assert.Equal(new[] { early }, Rows(mAdmin.Post(list, "查询", (list.NameAfter("单据日期"), "2026-01-01"), (list.NameAfter("单据日期", 1), "2026-01-05"))));
            Assert.Equal(new[] { late }, Find("单据日期", "2026-02-01"));
            // The second 创建日期 field is the upper bound: only early, moved to 2025, was created by
            // 2025-12-31.
            Assert.Equal(new[] { early }, Find("创建日期", "2025-12-31", 1));
            Assert.Equal(new[] { early }, Find("备注", "urg"));
        }
    }
}
