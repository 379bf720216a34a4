/*
 * Runs the Sms program in-process with argument lists, as its command line would, and checks the
 * text it writes. The database sender writes to a temp SQLite file. The EIE sender is given a temp
 * text file as its DBServer. The WCF classes talk to a gateway stub started as a separate process.
 * Each test instance gets new file names, and Dispose deletes them.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Quasalia.Web.Pages.EIE;
using Xunit;

namespace Tests
{
    public class SmsTests : IDisposable
    {
        readonly string mDb = Path.Combine(Path.GetTempPath(), "sms-" + Guid.NewGuid().ToString("N") + ".db");
        readonly string mFile = Path.Combine(Path.GetTempPath(), "eie-" + Guid.NewGuid().ToString("N") + ".txt");

        static string Sms(params string[] args)
        {
            var output = new StringWriter();
            // global:: is needed because, inside this class, the bare name Sms would refer to the
            // Sms method above.
            global::Sms.Program.Run(args, output);
            // Trimmed so a trailing newline does not affect the comparisons.
            return output.ToString().Trim();
        }

        object Sql(string sql) { return Site.Sql(mDb, sql); }

        public void Dispose()
        {
            File.Delete(mDb);
            File.Delete(mFile);
        }

        [Fact]
        public void DatabaseSenderInsertsARowPerMessage()
        {
            Sql("CREATE TABLE Sms(Receiver TEXT, Content TEXT, Sender TEXT)");
            var fields = new[] { "DbName=" + mDb, "ReceiverField=Receiver", "ContentField=Content" };
            // Arguments are a verb, the sender class, a sender, a receiver and the content, then
            // Key=Value settings. The first row sets SenderField, and the second uses a
            // schema-qualified table without one.
            Assert.Equal("sent", Sms(new[] { "send", "Quasalia.Web.Pages.DbSMSender", "10086", "138", "hello", "TableName=Sms", "SenderField=Sender" }.Concat(fields).ToArray()));
            Assert.Equal("sent", Sms(new[] { "send", "Quasalia.Web.Pages.DbSMSender", "10086", "139", "world", "TableName=main.Sms" }.Concat(fields).ToArray()));
            // The second row's sender is empty because it had no SenderField, so ifnull turns its
            // NULL into ''.
            Assert.Equal("138|hello|10086;139|world|", Sql("SELECT group_concat(Receiver || '|' || Content || '|' || ifnull(Sender, ''), ';') FROM Sms"));
            // A missing ReceiverField comes back as output text rather than as a thrown exception.
            Assert.Equal("ReceiverField Is Null Or Empty", Sms("send", "Quasalia.Web.Pages.DbSMSender", "-", "1", "x", "DbName=" + mDb, "TableName=Sms", "ContentField=Content"));
        }

        [Fact]
        public void DatabaseSenderQuotesEachPartOfItsNames()
        {
            // Both the table name and a column name need brackets. TableName is given as main.[Sms
            // log], and the ContentField is Order, so each dot-separated part must be quoted on
            // its own.
            Sql("CREATE TABLE [Sms log](Receiver TEXT, [Order] TEXT)");
            Assert.Equal("sent", Sms("send", "Quasalia.Web.Pages.DbSMSender", "-", "138", "hi", "DbName=" + mDb, "TableName=main.[Sms log]", "ReceiverField=Receiver", "ContentField=Order"));
            Assert.Equal("138 hi", Sql("SELECT Receiver || ' ' || [Order] FROM [Sms log]"));
        }

        [Fact]
        public void EieSenderSubmitsToThePlatform()
        {
            var settings = new[] { "DBServer=" + mFile, "DBUser=u", "DBPwd=p", "LoginUser=u", "SourceAddr=10086" };
            // The sender writes each message into the DBServer file. The expected line ends with
            // the source, destination and content, separated by tabs.
            Assert.Equal("sent", Sms(new[] { "send", "Quasalia.Web.Pages.EIE.EIESMSender", "-", "13800000000", "hello", "LoginPwd=p" }.Concat(settings).ToArray()));
            Assert.EndsWith("\t10086\t13800000000\thello", File.ReadAllText(mFile).Trim());
            Assert.Equal("目的地址不合法", Sms(new[] { "send", "Quasalia.Web.Pages.EIE.EIESMSender", "-", "abc", "x", "LoginPwd=p" }.Concat(settings).ToArray()));
            Assert.Equal("用户密码错误", Sms(new[] { "send", "Quasalia.Web.Pages.EIE.EIESMSender", "-", "138", "x", "LoginPwd=bad" }.Concat(settings).ToArray()));
            // Only the first send wrote a line; the two rejected sends wrote nothing.
            Assert.Single(File.ReadAllLines(mFile));
        }

        [Fact]
        public void EieExceptionNamesThePlatformsCodes()
        {
            // Each known code maps to fixed text. An unknown code gives fixed text followed by the
            // number, as the -1 case shows.
            Assert.Equal("接口没有初始化", new EIEException(-1001).Message);
            Assert.Equal("源地址不合法", new EIEException(-1031).Message);
            Assert.Equal("目的地址不合法", new EIEException(-1032).Message);
            Assert.Equal("用户不存在", new EIEException(-1054).Message);
            Assert.Equal("未登录", new EIEException(-1061).Message);
            Assert.Equal("EIE系统未定义的错误码-1", new EIEException(-1).Message);
        }

        [Fact]
        public void WcfSenderAndReceiverGoThroughTheGateway()
        {
            var port = Site.FreePort();
            var gateway = Process.Start(new ProcessStartInfo("mono", Path.Combine(Site.Root, "stubs/SmsService/bin/Debug/net48/SmsService.exe") + $" {port} acc pw 10000")
                { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // Reading one line of stdout waits until the stub is ready; the line's content is
                // not checked.
                gateway.StandardOutput.ReadLine();
                var url = $"Url=http://127.0.0.1:{port}/sms";
                Assert.Equal("sent", Sms("send", "Quasalia.Web.Pages.WcfSM.WcfSMSender", "-", "10000", "to the gateway", url, "Username=acc", "Password=pw"));
                Assert.Equal("sent", Sms("send", "Quasalia.Web.Pages.WcfSM.WcfSMSender", "-", "139", "elsewhere", url, "Username=acc", "Password=pw"));
                // Only the message sent to 10000 comes back to acc, as id, account, an empty field
                // and content, separated by tabs.
                Assert.Equal("1\tacc\t\tto the gateway", Sms("receive", "Quasalia.Web.Pages.WcfSM.WcfSmReceiver", url, "Username=acc", "Password=pw"));
                Assert.Equal("cleared", Sms("clear", "Quasalia.Web.Pages.WcfSM.WcfSmReceiver", "1", url, "Username=acc", "Password=pw"));
                Assert.Equal("", Sms("receive", "Quasalia.Web.Pages.WcfSM.WcfSmReceiver", url, "Username=acc", "Password=pw"));
                Assert.Equal("用户名或密码错误", Sms("receive", "Quasalia.Web.Pages.WcfSM.WcfSmReceiver", url, "Username=acc", "Password=bad"));
            }
            finally
            {
                // Killed in finally so the stub does not outlive a failing assertion.
                gateway.Kill();
            }
        }
    }
}
