// Stand-in for the framework's message service, the host of the short-message senders and
// receivers: it creates one by its type name, sets its properties from Name=Value arguments and
// sends a message, prints the received ones, or clears one by its foreign ID.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FendaVan.WPFFrameworks;

namespace Sms
{
    public static class Program
    {
        const string Usage = "usage: sms send TYPE SENDER RECEIVER CONTENT [Name=Value...] (SENDER - for none) | sms receive TYPE [Name=Value...] | sms clear TYPE FOREIGNID [Name=Value...]";

        public static int Main(string[] args)
        {
            return Run(args, Console.Out);
        }

        public static int Run(string[] args, TextWriter output)
        {
            try
            {
                int fixedArgs = args.Length == 0 ? 0 : args[0] == "send" ? 5 : args[0] == "clear" ? 3 : 2;
                if (args.Length < fixedArgs || fixedArgs == 0)
                    throw new ArgumentException(Usage);
                var target = Create(args[1], args.Skip(fixedArgs));
                switch (args[0])
                {
                    case "send":
                        ((ISMSender)target).Send(new ExternalMessage { Type = NameValueTemplate.ExternalMessageType.短信, Sender = args[2] == "-" ? null : args[2], Receiver = args[3], Content = args[4] });
                        output.WriteLine("sent");
                        break;
                    case "receive":
                        foreach (var m in ((ISMReceiver)target).Receive())
                            output.WriteLine(m.ForeignID + "\t" + m.Sender + "\t" + m.SendTime + "\t" + m.Content);
                        break;
                    case "clear":
                        ((ISMReceiver)target).Clear(args[2]);
                        output.WriteLine("cleared");
                        break;
                    default:
                        throw new ArgumentException(Usage);
                }
                return 0;
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                output.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>The sender or receiver of that type name, with its properties set.</summary>
        static object Create(string typeName, System.Collections.Generic.IEnumerable<string> settings)
        {
            var type = typeof(Quasalia.Web.Pages.DbSMSender).Assembly.GetType(typeName, true);
            var target = Activator.CreateInstance(type);
            foreach (var s in settings)
            {
                var kv = s.Split(new[] { '=' }, 2);
                var p = type.GetProperty(kv[0]) ?? throw new ArgumentException(type.Name + " has no property " + kv[0]);
                p.SetValue(target, Convert.ChangeType(kv[1], p.PropertyType));
            }
            return target;
        }
    }
}
