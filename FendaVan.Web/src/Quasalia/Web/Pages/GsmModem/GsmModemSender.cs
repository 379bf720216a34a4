using System;
using System.Threading;
using FendaVan.WPFFrameworks;

namespace Quasalia.Web.Pages.GsmModem
{
    /// <summary>
    /// 提供短信猫发送短信的功能
    /// </summary>
    public class GsmModemSender : ISMSender
    {
        /// <summary>
        /// When set, the modem is initialized on this port before every send; when empty, Send uses
        /// whatever state GsmModem already has.
        /// </summary>
        public string PortNumber { get; set; }

        #region ISMSender 成员

        public void Send(ExternalMessage message)
        {

            //如果短信猫没有被使用，并且已设定发送端口，则执行发送操作
            if (!Monitor.TryEnter(GsmModem.mDeviceLocker))
            {
                throw new Exception("发送短信时短信猫正在使用中");
            }
            else
            {
                try
                {
                    if (!string.IsNullOrEmpty(PortNumber))
                    {
                        GsmModem.Init(PortNumber);
                    }
                    GsmModem.Send(message.Receiver, message.Content);
                }
                finally
                {
                    // The lock is released even if Init or Send throws.
                    Monitor.Exit(GsmModem.mDeviceLocker);
                }
            }
        }

        #endregion
    }
}
