// Stand-in for the SMS gateway behind SmsServiceClient: a WCF service over basic HTTP on
// 127.0.0.1 with one account. A message sent to the gateway's own number is kept as received
// for the account, with the account as sender; other messages are only written to the output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Quasalia.Services.Clients;

namespace SmsService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class Gateway : ISmsService
    {
        readonly string mUser, mPassword, mNumber;
        readonly List<SmsMessage> mReceived = new List<SmsMessage>();
        int mLastKey;

        public Gateway(string user, string password, string number)
        {
            mUser = user;
            mPassword = password;
            mNumber = number;
        }

        void SignIn(string username, string password)
        {
            if (username != mUser || password != mPassword)
                throw new FaultException("用户名或密码错误");
        }

        public void Send(string username, string password, string receiver, string content)
        {
            SignIn(username, password);
            Console.WriteLine("sent to " + receiver + ": " + content);
            if (receiver == mNumber)
                mReceived.Add(new SmsMessage { Sender = username, Content = content, Key = (++mLastKey).ToString() });
        }

        public SmsMessage[] Receive(string username, string password)
        {
            SignIn(username, password);
            return mReceived.ToArray();
        }

        public void Clear(string username, string password, string key)
        {
            SignIn(username, password);
            mReceived.RemoveAll(m => m.Key == key);
        }

        /// <summary>SmsService PORT USER PASSWORD [NUMBER]: serves http://127.0.0.1:PORT/sms until stopped.</summary>
        public static void Main(string[] args)
        {
            var url = "http://127.0.0.1:" + args[0] + "/sms";
            var host = new ServiceHost(new Gateway(args[1], args[2], args.Length > 3 ? args[3] : "10000"), new Uri(url));
            host.AddServiceEndpoint(typeof(ISmsService), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine("gateway on " + url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
