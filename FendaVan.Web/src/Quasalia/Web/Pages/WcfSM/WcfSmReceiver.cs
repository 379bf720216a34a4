/*
 * Fetches incoming short messages from the SMS web service and maps them to ExternalMessage
 * objects. Clear removes a message by the key kept in ForeignID. Every call opens its own client
 * with a one-hour operation timeout, using Url, Username and Password.
 */
using Quasalia.Services.Clients;
using System;
using System.Collections.Generic;
using FendaVan.WPFFrameworks;
using System.ServiceModel;

namespace Quasalia.Web.Pages.WcfSM
{
    public class WcfSmReceiver : ISMReceiver
    {
        #region ISMReceiver 成员

        public IList<ExternalMessage> Receive()
        {
            using (var client = SmsServiceClient.CreateClient(Url))
            {
                client.InnerChannel.OperationTimeout = new TimeSpan(1, 0, 0);
                // Maps each service message to an ExternalMessage. The service key is kept as
                // ForeignID, which is the value Clear later takes.
                var msgs = client.Receive(Username, Password);
                var result = new List<ExternalMessage>();
                foreach (var m in msgs)
                {
                    var message = new ExternalMessage()
                    {
                        Sender = m.Sender,
                        Content = m.Content,
                        ForeignID = m.Key,
                    };
                    result.Add(message);
                }
                // The list is built completely before the client is disposed at the end of the
                // using block.
                return result;
            }
        }

        #endregion

        public string Url { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Takes the ForeignID from a message returned by Receive.
        /// </summary>
        public void Clear(string foreignID)
        {
            using (var client = SmsServiceClient.CreateClient(Url))
            {
                client.InnerChannel.OperationTimeout = new TimeSpan(1, 0, 0);
                client.Clear(Username, Password, foreignID);
            }
        }
    }
}
