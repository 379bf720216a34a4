/*
 * Sends one short message through the EIE COM interface. Send accepts only short-message
 * ExternalMessages and copies the configured properties and the message fields into a
 * SubmitSMClass. It then opens a fresh connection for the call and runs initialize, login, submit
 * and logout in that order. Each step's result goes through CheckResult, so the first nonzero code
 * throws EIEException and skips the later steps. The finally block uninitializes the connection in
 * every case.
 */
using System;
using FendaVan.WPFFrameworks;
using Interop.EIE;

namespace Quasalia.Web.Pages.EIE
{
    public class EIESMSender : ISMSender
    {
        /// <summary>
        /// 检查操作结果值，如果不等于0则抛出异常
        /// </summary>
        /// <param name="result"></param>
        private static void CheckResult(int result)
        {
            // Zero is the only success value; every other value is wrapped with its code.
            if (result != 0)
            {
                throw new EIEException(result);
            }
        }

        #region ISMSender 成员

        public void Send(ExternalMessage message)
        {
            // Other message types raise an exception before any connection is opened.
            if (message.Type != NameValueTemplate.ExternalMessageType.短信)
            {
                throw new Exception("错误的消息类型");
            }
            SubmitSMClass SubmitSM = new SubmitSMClass();
            // The send time is the server's local current time, formatted as "yyyy-MM-dd
            // HH:mm:ss".
            SubmitSM.AtTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The chained assignment also overwrites message.Sender with the configured
            // SourceAddr, so the caller's message afterwards shows the address actually used.
            SubmitSM.SourceAddr = message.Sender= SourceAddr;
            SubmitSM.DestAddr = message.Receiver;
            SubmitSM.Content = message.Content;
            SubmitSM.StateReport = this.StateReport;
            SubmitSM.ServiceID = this.ServiceID;
            SubmitSM.FeeType = this.FeeType;
            SubmitSM.FeeCode = this.FeeCode;
            SubmitSM.SMType = SMType;
            SubmitSM.MessageID = this.MessageID;
            SubmitSM.DestAddrType = this.DestAddrType;

            EieConnectionClass EieConnection = new EieConnectionClass();
            try
            {
                // Connection credentials come from DBServer, DBUser and DBPwd; the login that
                // follows uses LoginUser and LoginPwd.
                CheckResult(EieConnection.EieInitialize(DBServer, DBUser, DBPwd));
                CheckResult(EieConnection.EieLogin(LoginUser,LoginPwd));
                CheckResult(EieConnection.SubmitSM(SubmitSM));
                CheckResult(EieConnection.EieLogout());
            }
            finally 
            {
                //一定会被执行一次EieUninitialize
                EieConnection.EieUninitialize();
                // Runs whether the steps succeeded or threw, so each Send ends with exactly one
                // uninitialize.
                EieConnection = null;
            }   
        }

        #endregion

        #region ISMSender

     
        /// <summary>
        /// The properties below are settings copied unchanged into every submission or into the
        /// connection calls; Send does not validate them.
        /// </summary>
        public byte StateReport
        {
            get;
            set;
        }

        public string SourceAddr
        {
            get;
            set;
        }

        public string ServiceID
        {
            get;
            set;
        }

        public string FeeType
        {
            get;
            set;
        }

        public string FeeCode
        {
            get;
            set;
        }

        public byte SMType
        {
            get;
            set;
        }

        public string MessageID
        {
            get;
            set;
        }

        public byte DestAddrType
        {
            get;
            set;
        }

        public string DBServer
        {
            get;
            set;
        }

        public string DBUser
        {
            get;
            set;
        }

        public string DBPwd
        {
            get;
            set;
        }

        public string LoginUser
        {
            get;
            set;
        }

        public string LoginPwd
        {
            get;
            set;
        } 

        #endregion
    }
}
