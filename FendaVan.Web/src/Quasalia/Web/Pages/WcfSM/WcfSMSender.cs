/*
 * Sends short messages through the SMS web service client. Each call opens a client for Url, sends
 * with Username and Password, and disposes the client again.
 */
using Quasalia.Services.Clients;
using System;
using FendaVan.WPFFrameworks;
using System.ServiceModel;

namespace Quasalia.Web.Pages.WcfSM
{
    public class WcfSMSender : ISMSender
    {
        public WcfSMSender()
        {
        }

        public WcfSMSender(string url)
        {
            this.Url = url;
        }

        #region ISMSender 成员

        /// <summary>
        /// Uses a new client for each message. The operation timeout is set to TimeSpan(1, 0, 0),
        /// which is one hour, before the call.
        /// </summary>
        public void Send(string receiver, string content)
        {
            using (var client = SmsServiceClient.CreateClient(Url))
            {
                client.InnerChannel.OperationTimeout = new TimeSpan(1, 0, 0);
                client.Send(Username, Password, receiver, content);
            }
        }

        #endregion

        public string Url { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        #region ISMSender Members


        /// <summary>
        /// Sends only Receiver and Content; any other fields of the message are not passed on.
        /// </summary>
        public void Send(ExternalMessage message)
        {
            this.Send(message.Receiver, message.Content);
        }

        #endregion
    }
}
