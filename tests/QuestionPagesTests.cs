/*
 * Drives the question pages as admin and as an ordinary user against one shared Site fixture,
 * checking alerts, redirects, rendered HTML and rows read back with SQL. Ask and Answer fill forms
 * found by their labels, and NewQuestion takes the new ID from the redirect after a question is
 * asked. Tests create their own questions with set prefixes and, where a list is searched, keep
 * only their own IDs, because questions from other tests stay in the shared database. Which
 * buttons a page offers depends on the viewer and on the question's resolved and locked columns,
 * which some tests set directly with SQL.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class QuestionPagesTests : IClassFixture<Site>
    {
        readonly Site mSite;
        readonly Browser mAdmin, mUser;

        public QuestionPagesTests(Site site)
        {
            mSite = site;
            mAdmin = site.SignIn("admin");
            // Two browsers, so the creator's view and another user's view can be compared on the
            // same question.
            mUser = site.SignIn("user");
        }

        WebPage Ask(Browser b, string subject, string keywords = "", string text = "")
        {
            var page = b.Get("Question_/QuestionNew.aspx");
            // Fields are found by the label text that comes before them, so the three posts land
            // in subject, keywords and description.
            return b.Post(page, "提交", (page.NameAfter("问题:"), subject), (page.NameAfter("关键字:"), keywords), (page.NameAfter("描述:"), text));
        }

        /// <summary>
        /// A successful ask redirects to the edit page, for example QuestionEdit.aspx?ID=17, giving
        /// "17".
        /// </summary>
        string NewQuestion(Browser b, string subject, string keywords = "", string text = "") { return Ask(b, subject, keywords, text).Redirect.Split('=')[1]; }

        WebPage Answer(Browser b, string id, string text)
        {
            var page = b.Get("Question_/QuestionEdit.aspx?ID=" + id);
            return b.Post(page, "提交回答", (page.NameAfter("回答问题"), text));
        }

        [Fact]
        public void UserAsksAQuestion()
        {
            var asked = Ask(mUser, "How to print?", "print paper", "details");
            Assert.Equal("提问成功", asked.Alert);
            var id = asked.Redirect.Split('=')[1];
            Assert.Equal("QuestionEdit.aspx?ID=" + id, asked.Redirect);
            Assert.Equal("How to print?|print paper|details|user", mSite.Sql($"SELECT q.Subject || '|' || q.Keywords || '|' || q.Text || '|' || u.Name FROM Question q JOIN WpfUser u ON u.ID = q.CreateUser_ID WHERE q.ID = {id}"));
            // Keywords are split on spaces, so "paper" becomes its own choice in the new-question
            // page.
            Assert.Contains("<option value='paper'/>", mUser.Get("Question_/QuestionNew.aspx").Html);

            var count = mSite.Sql("SELECT COUNT(*) FROM Question");
            // An empty subject raises an alert and adds no row, checked against the count taken
            // before.
            Assert.Equal("标题不能为空", Ask(mUser, "").Alert);
            Assert.Equal(count, mSite.Sql("SELECT COUNT(*) FROM Question"));

            // Removes the asking right from the user, so the new-question page must refuse.
            mSite.Sql("UPDATE WpfUser SET Roles = 'BaseFunctions.问答.回答' WHERE Name = 'user'");
            try { Assert.Contains("你没有权限", mUser.Get("Question_/QuestionNew.aspx").Text); }
            finally { mSite.Sql("UPDATE WpfUser SET Roles = 'BaseFunctions.公告.访问;BaseFunctions.公告.新建;BaseFunctions.问答.提问;BaseFunctions.问答.回答' WHERE Name = 'user'"); }
        }

        [Fact]
        public void ListFindsByEachFilter()
        {
            var a = NewQuestion(mAdmin, "QL alpha", "red blue", "first text");
            var b = NewQuestion(mAdmin, "QL beta", "red", "second text");
            Answer(mUser, b, "try rebooting");
            mSite.Sql($"UPDATE Question SET Resolved = 1 WHERE ID = {a}; UPDATE Question SET IsLocked = 1 WHERE ID = {b}");
            var list = mAdmin.Get("Question_/QuestionList.aspx");
            Assert.Contains("<a href=\"QuestionNew.aspx\">新建</a>", list.Html);
            // Only IDs a and b are kept, because other tests' questions also match some filters.
            string[] Find(string label, string value) => Regex.Matches(mAdmin.Post(list, "查询", (list.NameAfter(label), value)).Html, @"QuestionEdit\.aspx\?ID=(\d+)'")
                .Cast<Match>().Select(m => m.Groups[1].Value).Where(id => id == a || id == b).ToArray();
            Assert.Equal(new[] { a }, Find("问题号", a));
            Assert.Equal(new[] { a }, Find("已解决", "1"));
            Assert.Equal(new[] { b }, Find("锁定", "1"));
            Assert.Equal(new[] { b }, Find("标题", "QL be"));
            Assert.Equal(new[] { a }, Find("问题描述", "first"));
            // "blue red" matches only a, so every listed keyword must be present, in any order.
            Assert.Equal(new[] { a }, Find("关键字", "blue red"));
            Assert.Equal(new[] { a, b }, Find("关键字", "red"));
            // The answer filter matches part of the answer text, and the all-text filter finds the
            // same question.
            Assert.Equal(new[] { b }, Find("答:", "reboot"));
            Assert.Equal(new[] { b }, Find("所有文本:", "rebooting"));
        }

        [Fact]
        public void AllTextFindsAQuestionWithoutAnswers()
        {
            var id = NewQuestion(mAdmin, "QA unanswered gamma");
            var list = mAdmin.Get("Question_/QuestionList.aspx");
            Assert.Contains($"QuestionEdit.aspx?ID={id}'", mAdmin.Post(list, "查询", (list.NameAfter("所有文本:"), "unanswered gamma")).Html);
        }

        [Fact]
        public void EditAnswersResolvesLocksAndDeletes()
        {
            var id = NewQuestion(mAdmin, "QE question", "old");
            var page = mAdmin.Get("Question_/QuestionEdit.aspx?ID=" + id);
            Assert.Contains("<h1 class='pagetitle'>问题No." + id + "</h1>", page.Html);
            var saved = mAdmin.Post(page, "保存", (page.NameAfter("标题"), "QE changed"));
            Assert.Equal("保存成功", saved.Alert);
            Assert.Equal("QE changed", mSite.Sql("SELECT Subject FROM Question WHERE ID = " + id));

            var answered = Answer(mUser, id, "an <answer>");
            // The answer is shown HTML-encoded, with the answering user's name and time.
            Assert.Contains("an &lt;answer&gt;", answered.Html);
            Assert.Matches(@"回答人：<span[^>]*>user</span>回答时间：<span>[^<]+</span>", answered.Html);
            // After submitting, the answer box is rendered empty again.
            Assert.Matches(@"name=""" + answered.NameAfter("回答问题") + @"""[^>]*>\s*</textarea>", answered.Html);
            page = mAdmin.Get("Question_/QuestionEdit.aspx?ID=" + id);
            // A save with an empty title still renders the page with its answer.
            Assert.Contains("an &lt;answer&gt;", mAdmin.Post(page, "保存", (page.NameAfter("标题"), "")).Html);

            page = mAdmin.Get("Question_/QuestionEdit.aspx?ID=" + id);
            // The delete link of the answer sits behind a confirm, so the postback target is taken
            // from the link and posted straight.
            var delete = Regex.Match(page.Html, @"onclick=""return confirm\(&quot;确定要删除吗&quot;\);"" href=""javascript:__doPostBack\(&#39;([^&]+)&#39;").Groups[1].Value;
            Assert.DoesNotContain("an &lt;answer&gt;", mAdmin.Post(page, null, ("__EVENTTARGET", delete)).Html);
            Assert.Equal(0L, mSite.Sql("SELECT COUNT(*) FROM Question_Answer WHERE Question_ID = " + id));

            // Each button is pressed on a freshly fetched page, because resolving or locking
            // changes which buttons are offered.
            Assert.Equal("问题已解决", mAdmin.Post(mAdmin.Get(page.Url), "解决").Alert);
            Assert.Equal("问题被重新置为未解决", mAdmin.Post(mAdmin.Get(page.Url), "重置").Alert);
            Assert.Equal(0L, mSite.Sql("SELECT Resolved FROM Question WHERE ID = " + id));
            mAdmin.Post(mAdmin.Get(page.Url), "锁定");
            Assert.Equal(1L, mSite.Sql("SELECT IsLocked FROM Question WHERE ID = " + id));
            mAdmin.Post(mAdmin.Get(page.Url), "解锁");
            Assert.Equal(0L, mSite.Sql("SELECT IsLocked FROM Question WHERE ID = " + id));

            Answer(mUser, id, "again");
            // Deleting the question also removes its answers, so both counts are zero.
            mAdmin.Post(mAdmin.Get(page.Url), "删除");
            Assert.Equal("0|0", mSite.Sql($"SELECT (SELECT COUNT(*) FROM Question WHERE ID = {id}) || '|' || (SELECT COUNT(*) FROM Question_Answer WHERE Question_ID = {id})"));
        }

        [Fact]
        public void KeywordsAreResetOnAQuestionThatCannotBeSaved()
        {
            var id = NewQuestion(mUser, "QK question", "a");
            var page = mAdmin.Get("Question_/QuestionEdit.aspx?ID=" + id);
            // The question belongs to the user, so the admin's page has no save button, yet
            // keywords can still be reset.
            Assert.DoesNotContain("value=\"保存\"", page.Html);
            var reset = mAdmin.Post(page, "重新设置关键字", (page.NameAfter("<h1"), "x;y;"));
            Assert.Equal("操作成功", reset.Alert);
            // Semicolons become spaces and the trailing one is dropped: "x;y;" is stored as "x y".
            Assert.Equal("x y", mSite.Sql("SELECT Keywords FROM Question WHERE ID = " + id));
        }

        [Fact]
        public void StateDecidesSaveDeleteAnswerResolveAndReset()
        {
            var id = NewQuestion(mAdmin, "QR rules");
            bool Has(Browser b, string text) => b.Get("Question_/QuestionEdit.aspx?ID=" + id).Html.Contains("value=\"" + text + "\"");
            // On an open question the creator may save, delete, resolve and answer, while another
            // user may only answer.
            Assert.True(Has(mAdmin, "保存") && Has(mAdmin, "删除") && Has(mAdmin, "解决") && Has(mAdmin, "提交回答"));
            Assert.False(Has(mAdmin, "重置") || Has(mUser, "保存") || Has(mUser, "删除"));
            Assert.True(Has(mUser, "提交回答"));

            mSite.Sql($"UPDATE Question SET Resolved = 1 WHERE ID = {id}");
            // Once resolved, only reset remains for the creator and nobody can answer.
            Assert.True(Has(mAdmin, "重置"));
            Assert.False(Has(mAdmin, "保存") || Has(mAdmin, "删除") || Has(mAdmin, "解决") || Has(mUser, "提交回答"));

            // A locked question offers none of these buttons, even though it is not resolved.
            mSite.Sql($"UPDATE Question SET Resolved = 0, IsLocked = 1 WHERE ID = {id}");
            Assert.False(Has(mAdmin, "保存") || Has(mAdmin, "删除") || Has(mAdmin, "解决") || Has(mAdmin, "重置") || Has(mUser, "提交回答"));
        }
    }
}
