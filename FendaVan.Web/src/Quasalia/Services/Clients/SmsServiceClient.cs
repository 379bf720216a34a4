/*
 * Calls a remote SMS gateway over SOAP with WCF. ISmsService is the contract, SmsMessage carries
 * one received message, and SmsServiceClient forwards each call to the channel that ClientBase
 * opens. Every operation takes the account's username and password on each call. A caller builds
 * the client with CreateClient from the gateway's URL.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Quasalia.Services.Clients
{
    /// <summary>The SMS gateway's service: send a message, receive the messages sent to the account, clear one by its key.</summary>
    [ServiceContract(Namespace = "http://quasalia/services/sms")]
    public interface ISmsService
    {
        [OperationContract]
        void Send(string username, string password, string receiver, string content);

        [OperationContract]
        SmsMessage[] Receive(string username, string password);

        [OperationContract]
        void Clear(string username, string password, string key);
    }

    [DataContract(Namespace = "http://quasalia/services/sms")]
    public class SmsMessage
    {
        [DataMember]
        public string Sender { get; set; }

        [DataMember]
        public string Content { get; set; }

        /// <summary>
        /// The value to pass to Clear to remove this message from the gateway.
        /// </summary>
        [DataMember]
        public string Key { get; set; }
    }

    /// <summary>The gateway's client over basic HTTP.</summary>
    public class SmsServiceClient : ClientBase<ISmsService>, ISmsService
    {
        /// <summary>
        /// Private, so a client is only made through CreateClient.
        /// </summary>
        SmsServiceClient(BasicHttpBinding binding, EndpointAddress address) : base(binding, address) { }

        public static SmsServiceClient CreateClient(string url)
        {
            // By default the basic HTTP binding accepts at most 65536 bytes per reply. Raising the
            // limit lets Receive return a large batch of messages without a quota fault.
            return new SmsServiceClient(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(url));
        }

        public void Send(string username, string password, string receiver, string content)
        {
            // Each member passes its arguments unchanged to the WCF channel. A gateway fault or a
            // transport error comes back to the caller as an exception.
            Channel.Send(username, password, receiver, content);
        }

        public SmsMessage[] Receive(string username, string password)
        {
            return Channel.Receive(username, password);
        }

        public void Clear(string username, string password, string key)
        {
            Channel.Clear(username, password, key);
        }
    }
}
