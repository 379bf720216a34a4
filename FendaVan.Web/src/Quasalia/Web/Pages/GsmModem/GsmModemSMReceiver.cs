using System;
using System.Collections.Generic;
using FendaVan.WPFFrameworks;

namespace Quasalia.Web.Pages.GsmModem
{
    /// <summary>
    /// Reads and deletes messages received by the modem through the static GsmModem class, using
    /// the same GsmModem.mDeviceLocker lock as GsmModemSender. Each method tries the lock once
    /// without waiting and throws if another operation holds it. Receive stores each message's
    /// storage place in ForeignID, and Clear takes that ForeignID to remove the message.
    /// </summary>
    public class GsmModemSMReceiver : ISMReceiver
    {
        #region ISMReceiver 成员

        public void Clear(string foreignID)
        {
            // TryEnter does not wait, so a concurrent send or receive makes this fail immediately
            // instead of blocking.
            if (!System.Threading.Monitor.TryEnter(GsmModem.mDeviceLocker))
            {
                throw new Exception("清除已接收短信时,短信猫正在使用中");
            }
            try
            {
                // Expects the numeric place written by Receive; Convert.ToInt32 throws
                // FormatException for non-numeric text and returns 0 for null.
                GsmModem.RemoveReceivedMessage(Convert.ToInt32(foreignID));
            }
            finally
            {
                // Released in finally so a failed removal does not leave the modem locked.
                System.Threading.Monitor.Exit(GsmModem.mDeviceLocker);
            }
        }

        public IList<ExternalMessage> Receive()
        {
            if (!System.Threading.Monitor.TryEnter(GsmModem.mDeviceLocker))
            {
                throw new Exception("接收短信时短信猫正在使用中");
            }
            try
            {
                // Every message currently returned by the modem is converted; none are removed
                // here, so they come back on the next call until Clear is called.
                List<ReceivedSM> received = GsmModem.GetReceivedMessages();
                List<ExternalMessage> r = new List<ExternalMessage>();
                foreach (ReceivedSM rs in received) 
                {
                    ExternalMessage message = new ExternalMessage();
                    r.Add(message);

                    message.Type = NameValueTemplate.ExternalMessageType.收到短信;
                    message.Sender = rs.SenderNumber;
                    message.Content = rs.Content;
                    message.SendTime = rs.Time;
                    // Received messages are given the success status value.
                    message.Status = NameValueTemplate.ExternalMessageStatus.发送成功;
                    // The place is kept as text so that Clear(message.ForeignID) can later delete
                    // this exact message.
                    message.ForeignID = rs.Place.ToString();
                }
                return r;
            }
            finally
            {
                System.Threading.Monitor.Exit(GsmModem.mDeviceLocker);
            }
        }

        #endregion
    }
}
