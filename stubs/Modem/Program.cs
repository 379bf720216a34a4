// Stand-in for a GSM modem (a device): it listens on 127.0.0.1 and answers the AT commands that
// GsmModem sends, one connection at a time. Each submitted PDU is appended to the sent file; the
// stored messages are the SMS-DELIVER PDUs of the inbox file, one a line, the line number being
// the SIM place (a deleted message leaves its line empty).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Modem
{
    public static class Program
    {
        /// <summary>Modem PORT INBOX SENT [CENTER]: CENTER is the SMS center number the modem reports.</summary>
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            string inbox = args[1], sent = args[2], center = args.Length > 3 ? args[3] : "8613800100500";
            Console.WriteLine("modem on 127.0.0.1:" + args[0]);
            while (true)
                using (var client = listener.AcceptTcpClient())
                    Serve(client.GetStream(), inbox, sent, center);
        }

        static void Serve(Stream stream, string inbox, string sent, string center)
        {
            var line = new StringBuilder();
            bool pdu = false;
            int b, reference = 0;
            void Reply(string s) { var bytes = Encoding.ASCII.GetBytes(s); stream.Write(bytes, 0, bytes.Length); }
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == 26)
                {
                    if (pdu && line.Length > 0)
                    {
                        File.AppendAllText(sent, line + "\n");
                        Reply("\r\n+CMGS: " + ++reference + "\r\n\r\nOK\r\n");
                    }
                    pdu = false;
                    line.Clear();
                }
                else if (b == '\r' && !pdu)
                {
                    var command = line.ToString().Trim();
                    line.Clear();
                    if (command == "AT" || command == "AT+CMGF=0" || command == "AT+CNMI=2,1")
                        Reply("\r\nOK\r\n");
                    else if (command == "AT+CSCA?")
                        Reply("\r\n+CSCA: \"+" + center + "\",145\r\n\r\nOK\r\n");
                    else if (command.StartsWith("AT+CMGS="))
                    {
                        pdu = true;
                        Reply("\r\n> ");
                    }
                    else if (command == "AT+CMGL=4")
                    {
                        var stored = File.Exists(inbox) ? File.ReadAllLines(inbox) : new string[0];
                        var list = new StringBuilder();
                        for (int i = 0; i < stored.Length; i++)
                            if (stored[i].Trim().Length > 0)
                                list.Append("\r\n+CMGL: " + (i + 1) + ",1,," + TpduLength(stored[i].Trim()) + "\r\n" + stored[i].Trim());
                        Reply(list + "\r\n\r\nOK\r\n");
                    }
                    else if (command.StartsWith("AT+CMGD="))
                    {
                        var stored = File.ReadAllLines(inbox);
                        int place = int.Parse(command.Substring(8));
                        if (place >= 1 && place <= stored.Length)
                            stored[place - 1] = "";
                        File.WriteAllLines(inbox, stored);
                        Reply("\r\nOK\r\n");
                    }
                    else
                        Reply("\r\nERROR\r\n");
                }
                else if (b != '\n')
                    line.Append((char)b);
            }
        }

        /// <summary>The PDU's length in octets without its SMS center part.</summary>
        static int TpduLength(string pdu)
        {
            return pdu.Length / 2 - 1 - Convert.ToInt32(pdu.Substring(0, 2), 16);
        }
    }
}
