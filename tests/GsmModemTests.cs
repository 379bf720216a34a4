/*
 * Tests the GSM modem code: sending and receiving through a command-line runner against a modem
 * process that keeps its inbox and sent messages in temp files, plus direct checks of message
 * splitting, PDU parsing and the port settings struct. The Modem fixture starts that process,
 * waits for it, and sets an environment variable with its address before any test runs. Send tests
 * decode each submitted PDU back to number and text. Private members are reached through
 * reflection on the page assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Quasalia.Web.Pages.GsmModem;
using Xunit;

namespace Tests
{
    /// <summary>The modem stand-in on a free port, with its inbox and sent files; GSM_MODEM points the kernel32 stand-in at it.</summary>
    public sealed class Modem : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates both files empty, so the process can open them at once.
        /// </summary>
        public readonly string Inbox = Path.GetTempFileName(), Sent = Path.GetTempFileName();
        readonly Process mProcess;

        public Modem()
        {
            var port = Site.FreePort();
            mProcess = Process.Start(new ProcessStartInfo("mono", $"{Path.Combine(Site.Root, "stubs/Modem/bin/Debug/net48/Modem.exe")} {port} {Inbox} {Sent}")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the first output line blocks until the modem process is up, so no test talks
            // to a port that is not listening yet.
            mProcess.StandardOutput.ReadLine();
            // The variable is set for this whole test process and is read when the modem
            // connection opens.
            Environment.SetEnvironmentVariable("GSM_MODEM", "127.0.0.1:" + port);
        }

        public void Dispose()
        {
            // The process is killed before its files are deleted, so it no longer holds them open.
            mProcess.Kill();
            File.Delete(Inbox);
            File.Delete(Sent);
        }
    }

    public class GsmModemTests : IClassFixture<Modem>
    {
        const string Center = "0891683108100005F0";
        readonly Modem mModem;

        public GsmModemTests(Modem modem) { mModem = modem; }

        static string Sms(params string[] args)
        {
            var output = new StringWriter();
            // Runs the program in-process and captures what it writes, such as "sent" or an error
            // message.
            global::Sms.Program.Run(args, output);
            return output.ToString().Trim();
        }

        /// <summary>The receiver number and UCS-2 text of a submitted PDU ({center}11000D91{number}000800{length}{text}).</summary>
        static (string Number, string Text) Decode(string pdu)
        {
            // Center is 18 hex digits and the fixed header adds 8 more, so the receiver number
            // begins at offset 26.
            Assert.StartsWith(Center + "11000D91", pdu);
            // Swaps each pair of digits and drops the F that pads an odd-length number: "2143F5"
            // becomes "12345".
            var number = new string(pdu.Substring(26, 14).Select((c, i) => pdu[26 + (i ^ 1)]).ToArray()).TrimEnd('F');
            Assert.Equal("000800", pdu.Substring(40, 6));
            // The text starts at offset 48 and is read two hex digits per byte; the byte at offset
            // 46 must equal the byte count.
            var bytes = Enumerable.Range(0, (pdu.Length - 48) / 2).Select(i => Convert.ToByte(pdu.Substring(48 + i * 2, 2), 16)).ToArray();
            Assert.Equal(bytes.Length, Convert.ToInt32(pdu.Substring(46, 2), 16));
            return (number, Encoding.BigEndianUnicode.GetString(bytes));
        }

        static IList<string> Split(string content)
        {
            // The method is looked up by name through reflection, so a failure inside it surfaces
            // wrapped in a TargetInvocationException.
            return (IList<string>)typeof(ReceivedSM).Assembly.GetType("Quasalia.Web.Pages.GsmModem.GsmModem").GetMethod("SplitMessageContent").Invoke(null, new object[] { content });
        }

        [Fact]
        public void SenderSubmitsEachPartAsAPdu()
        {
            File.WriteAllText(mModem.Sent, "");
            // The test expects the 86 prefix to be added to an 11-digit number, so the first PDU's
            // number reads 8613912345678.
            Assert.Equal("sent", Sms("send", "Quasalia.Web.Pages.GsmModem.GsmModemSender", "-", "13912345678", "你好，世界", "PortNumber=COM1"));
            var long150 = string.Concat(Enumerable.Range(0, 150).Select(i => (char)('a' + i % 26)));
            Assert.Equal("sent", Sms("send", "Quasalia.Web.Pages.GsmModem.GsmModemSender", "-", "8613012345678", long150, "PortNumber=COM1"));
            // 651 characters would need more than ten parts, so nothing is sent and only three
            // PDUs follow the first.
            Assert.Equal("不支持拆分短信为10条以上", Sms("send", "Quasalia.Web.Pages.GsmModem.GsmModemSender", "-", "139", new string('x', 651), "PortNumber=COM1"));
            var sent = File.ReadAllLines(mModem.Sent).Select(Decode).ToArray();
            Assert.Equal(("8613912345678", "你好，世界"), sent[0]);
            // 150 characters split into 65, 65 and 20, each behind a "(n/3)" prefix of five
            // characters, so every part stays within 70.
            Assert.Equal(new[] { "(1/3)" + long150.Substring(0, 65), "(2/3)" + long150.Substring(65, 65), "(3/3)" + long150.Substring(130) }, sent.Skip(1).Select(s => s.Text));
            Assert.All(sent.Skip(1), s => Assert.Equal("8613012345678", s.Number));
            Assert.Equal(4, sent.Length);
        }

        [Fact]
        public void SplittingKeepsEachPartWithinSeventyCharacters()
        {
            // Exactly 70 characters stay one part with no prefix.
            Assert.Equal(new[] { new string('a', 70) }, Split(new string('a', 70)));
            var parts = Split(new string('b', 71));
            // 71 characters become two parts: 5 prefix characters plus 65 fill the first part to
            // 70, leaving 6.
            Assert.Equal(new[] { "(1/2)" + new string('b', 65), "(2/2)" + new string('b', 6) }, parts);
            // 630 characters make ten parts of 63; the longer "(10/10)" prefix still keeps 7 + 63
            // = 70. Indexes 0 and 9 pick the first and last part.
            Assert.Equal(new[] { "(1/10)" + new string('c', 63), "(10/10)" + new string('c', 63) }, Split(new string('c', 630)).Where((p, i) => i % 9 == 0));
            // One more character would need an eleventh part; the message is read from
            // InnerException because of the reflective call.
            Assert.Equal("不支持拆分短信为10条以上", Assert.ThrowsAny<Exception>(() => Split(new string('c', 631))).InnerException.Message);
        }

        [Fact]
        public void PortSettingsHaveTheLayoutOfTheNativeDcb()
        {
            var dcb = typeof(ReceivedSM).Assembly.GetType("Quasalia.Web.Pages.GsmModem.GsmModem+CommPort+DCB");
            // 28 bytes in all with ByteSize at offset 18 matches the Win32 DCB layout, so the
            // struct can be marshalled to the native port calls.
            Assert.Equal((28, 18), (Marshal.SizeOf(dcb), (int)Marshal.OffsetOf(dcb, "ByteSize")));
        }

        const string Ucs2 = Center + "040D91683119325476F8000821806151120000084F60597D4E16754C";
        const string Bit7 = Center + "040D91683110325476F80000218061511230000AE8329BFD4697D9EC37";

        [Fact]
        public void ReceivedMessagesAreParsedFromTheListing()
        {
            // Place comes from the first number after +CMGL, and each PDU on the following line is
            // parsed for sender, time, encoding and text.
            var list = ReceivedSM.ParseList("\r\n+CMGL: 3,1,,24\r\n" + Ucs2 + "\r\n+CMGL: 7,1,,26\r\n" + Bit7 + "\r\n\r\nOK\r\n");
            Assert.Equal(new[] { 3, 7 }, list.Select(m => m.Place));
            Assert.Equal(new[] { "13912345678", "13012345678" }, list.Select(m => m.SenderNumber));
            Assert.Equal(new[] { "你好世界", "hellohello" }, list.Select(m => m.Content));
            Assert.Equal(new[] { true, false }, list.Select(m => m.ChineseEncoding));
            Assert.Equal(new DateTime(2012, 8, 16, 15, 21, 3), list[1].Time);
            Assert.Equal("13800100500", list[0].CenterNumber);
            // A listing with no +CMGL entries gives an empty list rather than an error.
            Assert.Empty(ReceivedSM.ParseList("\r\nOK\r\n"));
        }

        [Fact]
        public void SevenBitTextKeepsItsLengthAndTheGsmAlphabet()
        {
            var sm = new ReceivedSM();
            // The length byte 07 counts septets, so exactly seven characters come out and fill
            // bits do not add an eighth; the text mixes letters with characters whose GSM codes
            // differ from ASCII.
            sm.ParseContent(Center + "040D91683110325476F8000021806151123000" + "07" + "618058308E9001");
            Assert.Equal("a@b$c_d", sm.Content);
        }

        [Fact]
        public void ReceiverListsAndClearsTheStoredMessages()
        {
            File.WriteAllLines(mModem.Inbox, new[] { Ucs2, Bit7 });
            // Each output line is place, number, time and text separated by tabs; the places 1 and
            // 2 follow the order of lines in the inbox file.
            var received = Sms("receive", "Quasalia.Web.Pages.GsmModem.GsmModemSMReceiver").Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Equal(new[] { "1\t13912345678\t" + new DateTime(2012, 8, 16, 15, 21, 0) + "\t你好世界", "2\t13012345678\t" + new DateTime(2012, 8, 16, 15, 21, 3) + "\thellohello" }, received);
            Assert.Equal("cleared", Sms("clear", "Quasalia.Web.Pages.GsmModem.GsmModemSMReceiver", "1"));
            Assert.StartsWith("2\t13012345678", Sms("receive", "Quasalia.Web.Pages.GsmModem.GsmModemSMReceiver"));
            // Clearing place 1 blanks the first line rather than removing it, so the second
            // message keeps place 2.
            Assert.Equal(new[] { "", Bit7 }, File.ReadAllLines(mModem.Inbox));
        }
    }
}
