/*
 * Drives a GSM modem over a Win32 serial port with AT commands, to send SMS in PDU mode and to
 * list and delete messages stored on the SIM. One private instance holds the port name, baud rate,
 * service-centre number and a PDU-mode flag. The public static Send, GetReceivedMessages and
 * RemoveReceivedMessage take one lock and forward to that instance. Each operation picks a port if
 * none is set, opens and configures the modem, does its work, and closes the port in a finally
 * block, so no connection lasts between calls. Long text is split into numbered parts, and each
 * part is encoded as UCS-2 and sent with AT+CMGS.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Quasalia.Web.Pages.GsmModem
{
    internal class GsmModem
    {
        internal static readonly object mDeviceLocker = new object();
        /// <summary>
        /// The single instance behind every static entry point. Its PortNum, CenterNumber, BaudRate
        /// and PDU-mode flag persist across calls, while ss_port is recreated on each connect and
        /// cleared on each disconnect.
        /// </summary>
        static GsmModem mCurrent = new GsmModem();
        CommPort ss_port;
        /// <summary>
        /// nLength on this encoder is written by smsEncodedsms and read immediately afterwards in
        /// SendPart, so the two steps must not interleave across threads.
        /// </summary>
        PDUencoding pdu = new PDUencoding();

        GsmModem()
        {

        }

        /// <summary>
        /// The finalizer closes the port if it is still open when the instance is collected.
        /// </summary>
        ~GsmModem()
        {
            DisconnectModem();
        }

        /// <summary>
        /// Closes the shared instance's port but keeps its settings, so the next operation
        /// reconnects to the same PortNum.
        /// </summary>
        static void Reset()
        {
            mCurrent.DisconnectModem();
        }

        /// <summary>
        /// 短信猫的串口名称，如串口1为“COM1”
        /// </summary>
        /// <param name="portNum"></param>
        public static void Init(string portNum)
        {
            // A non-empty port name turns off auto-detection in AutoSelectModemPort. Leaving it
            // empty makes the next operation probe every port.
            mCurrent.PortNum = portNum;
        }

        /// <summary>
        /// 自动探测短信猫串口
        /// </summary>
        private void AutoSelectModemPort()
        {
            // Once a port has been chosen, by Init or by an earlier probe, it is reused without
            // probing again.
            if (!string.IsNullOrEmpty(PortNum))
            {
                return;
            }

            // Each port is probed with the full ConnectModem sequence. The first port that
            // completes it stays in PortNum, and a port that fails resets PortNum to empty. If
            // every port fails, PortNum ends empty and the caller's ConnectModem throws.
            foreach (string port in System.IO.Ports.SerialPort.GetPortNames())
            {
                PortNum = port;
                try
                {
                    ConnectModem();
                    break;
                }
                catch
                {
                    PortNum = string.Empty;
                }
                finally
                {
                    // This also runs after a successful probe, so the port is closed again and the
                    // caller must call ConnectModem itself; only PortNum carries over.
                    DisconnectModem();
                }
            }      
        }

        private void SetReceiveOptions()
        {
            // AT+CNMI configures how the modem reports newly arrived messages. The reply is
            // checked only for the substring OK.
            ss_port.Write(Encoding.ASCII.GetBytes("AT+CNMI=2,1\r"));
            if (!IsOKResponse(GetResponse()))
            {
                throw new Exception("设置短信接收方式失败");
            }
        }

        void ConnectModem()
        {
            if (string.IsNullOrEmpty(PortNum))
            {
                throw new Exception("未能检测到短信猫");
            }

            // A fresh CommPort is created on every connect; the previous one has already been
            // closed and cleared by DisconnectModem.
            ss_port = new CommPort();

            // 设置串口参数
            ss_port.PortNum = PortNum;         //设置串口名
            ss_port.BaudRate = BaudRate;       //设置波特率     
            ss_port.ByteSize = 8;            //设置数据位
            ss_port.Parity = 0;            //设置奇偶校验
            ss_port.StopBits = 1;            //设置停止位	
            // Every GetResponse read is bounded by this value, so each AT exchange can wait up to
            // five seconds when the modem answers with fewer bytes than requested.
            ss_port.ReadTimeout = 5000;        //设置5 秒超时
            try
            {
                // The order matters: the port must be open before any write; AT is confirmed
                // before configuration; the centre number is fetched because every PDU embeds it;
                // and PDU mode must be set because SendPart writes hex PDUs.
                ss_port.Open();
                TestATCommand();
                SetCenterNumber();
                SetPDUMessageType();
                SetReceiveOptions();
            }
            catch (Exception ex)
            {
                // The inner message is kept in the text and the original exception becomes
                // InnerException, so callers see the port and baud rate that failed.
                throw new Exception(string.Format("打开串口{0}波特率{1}失败," + ex.Message, PortNum, BaudRate), ex);
            }
        }

        void DisconnectModem()
        {
            if (ss_port != null)
            {
                // Opened is set only after CommPort.Open succeeds, so a port that failed during
                // Open is not closed here.
                if (ss_port.Opened)
                {
                    ss_port.Close();
                }
                ss_port = null;
            }
        }

        public string CenterNumber { get; set; }

        public string PortNum { get; set; }

        int mBaudRate = 9600;
        public int BaudRate
        {
            get { return mBaudRate; }
            set { mBaudRate = value; }
        }

        /// <summary>
        /// Serializes every public static operation because the shared instance keeps its port
        /// handle and encoder state in fields that a second thread would overwrite mid-exchange.
        /// </summary>
        static readonly object operationLock = new object();

        public static void Send(string mobileNumber, string content)
        {
            lock (operationLock)
            {
                mCurrent.SendWhole(mobileNumber, content); 
            }
        }

        public static List<ReceivedSM> GetReceivedMessages()
        {
            List<ReceivedSM> messages;
            lock (operationLock)
            {
                messages = mCurrent.GetSimMessages();
            }
            return messages;
        }

        public static void RemoveReceivedMessage(int place)
        {
            lock (operationLock)
            {
                mCurrent.RemoveSimMessage(place);
            }
        }

        public void RemoveSimMessage(int place)
        {
            try
            {
                AutoSelectModemPort();
                ConnectModem();

                // AT+CMGD deletes the message at the given storage index. The reply is read but
                // not inspected, so a failed delete raises no exception.
                ss_port.Write(Encoding.ASCII.GetBytes("AT+CMGD=" + place.ToString() + "\r"));
                GetResponse();
            }
            finally
            {
                DisconnectModem();
            }
        }

        public List<ReceivedSM> GetSimMessages()
        {            
            try
            {
                AutoSelectModemPort();
                ConnectModem();

                // AT+CMGL=4 asks for all stored messages in PDU mode. Only what arrives in one
                // read of at most 6000 bytes is parsed by ReceivedSM.ParseList.
                ss_port.Write(Encoding.ASCII.GetBytes("AT+CMGL=4\r"));
                string result = GetResponse(6000);
                List<ReceivedSM> results = ReceivedSM.ParseList(result);
                return results;
            }
            finally
            {
                DisconnectModem();
            }
        }

        public static IList<string> SplitMessageContent(string content)
        {
            // Seventy UCS-2 characters fill the 140-octet user data of one message, so such
            // content is sent as a single unnumbered part.
            if (content.Length <= 70)
            {
                return new List<string> { content };
            }
            int length = content.Length;
            // Each part carries at most 65 characters plus a "(i/n)" prefix of 5 characters, which
            // stays within 70 while n is 9 or less; beyond nine parts of 65 each part takes 63
            // characters, since "(10/10)" has 7.
            int maxLength = length > 9 * 65 ? 63 : 60 + 5;
            // Ceiling division. For example, 100 characters with maxLength 65 gives 100/65 = 1,
            // and since 65 < 100 the count becomes 2.
            int count = length / maxLength;
            if (count * maxLength < length)
            {
                count++;
            }
            // The limit is 10 parts, so content longer than 630 characters is rejected before
            // anything is sent.
            if (count > 10)
            {
                throw new Exception("不支持拆分短信为10条以上");
            }
            List<string> results = new List<string>();
            for (int i = 0; i < count; i++)
            {
                int currentLength = maxLength;
                if (i.Equals(count - 1))
                {
                    // The last part takes the remainder; in the 100-character example it gets 100
                    // - 65 = 35 characters.
                    currentLength = length - maxLength * i;
                }
                // Produces, for example, "(1/2)" followed by 65 characters and then "(2/2)"
                // followed by 35.
                results.Add(string.Format("({0}/{1}){2}", i + 1, count, content.Substring(maxLength * i, currentLength)));
            }
            return results;
        }

        static bool WaitSend(string response)
        {
            // After AT+CMGS the modem answers with a ">" prompt when it is ready to accept the
            // PDU.
            if (response.Length > 0 && response.Trim().EndsWith(">"))
            {
                return true;
            }
            return false;
        }

        void SendWhole(string mobileNumber, string content)
        {
            try
            {
                AutoSelectModemPort();
                ConnectModem();
                // Parts go out in order over one connection. An exception on one part stops the
                // rest, and parts already sent are not recalled.
                foreach (string part in SplitMessageContent(content))
                {
                    SendPart(mobileNumber, part);
                }
            }
            finally
            {
                DisconnectModem();
            }
        }

        void SendPart(string mobileNumber, string content)
        {
            // Guards direct callers; parts produced by SplitMessageContent never exceed 70
            // characters.
            if (content.Length > 70)
            {
                throw new Exception("短信的内容大于70不能发送:" + content);
            }            

            // Re-checking AT before each part also lets TestATCommand clear a ">" prompt left by
            // an earlier failed part.
            TestATCommand();

            // CenterNumber comes from Init-style configuration or from the AT+CSCA? query in
            // SetCenterNumber, and must be set before this call.
            string sms_str = pdu.smsEncodedsms(CenterNumber, mobileNumber, content);
            // The AT+CMGS length is the TPDU byte count without the SMSC field, and smsEncodedsms
            // computes it into nLength.
            byte[] command = Encoding.ASCII.GetBytes(String.Format("AT+CMGS={0}\r", pdu.nLength));
            ss_port.Write(command);
            string response = GetResponse();
            if (!WaitSend(response))
            {
                throw new Exception("未能得到允许发送消息标志");
            }

            // Ctrl-Z (26) ends PDU input and tells the modem to transmit.
            ss_port.Write(Encoding.ASCII.GetBytes(sms_str + (char)26));

            //睡眠，调试时，根据短信猫的好坏调整睡眠值
            Thread.Sleep(3000);

            //得到短信息完成响应，并判断响应是否包含错误
            response = GetResponse();
            // After the fixed three-second wait, up to sixty further reads are made one second
            // apart. Each read may itself block for up to ReadTimeout, and the loop stops at the
            // first non-empty reply.
            for (int i = 0; i < 60 && string.IsNullOrEmpty(response); i++)
            {
                Thread.Sleep(1000);
                response = GetResponse();
            }

            if (string.IsNullOrEmpty(response))
            {
                throw new Exception("未能得到短信发送返回结果");
            }

            // Any occurrence of "ERROR" in the reply counts as a failure; a reply without it is
            // taken as success.
            if (IsErrorResponse(response))
            {
                throw new Exception("短信发送失败");
            }
        }

        /// <summary>
        /// 获取短信猫的返回
        /// </summary>
        /// <returns></returns>
        string GetResponse()
        {
            // Decodes only the bytes that actually arrived within the read timeout, so the result
            // may be empty or hold only part of the modem's reply.
            var buffer = ss_port.Read(128);
            return Encoding.ASCII.GetString(buffer);
        }

        string GetResponse(int length)
        {
            var buffer = ss_port.Read(length);
            return Encoding.ASCII.GetString(buffer);
        }

        /// <summary>
        /// 短信猫是否返回错误
        /// </summary>
        /// <returns></returns>
        static bool IsErrorResponse(string response)
        {
            // Substring match: the text may appear anywhere in the reply, including after echoed
            // commands.
            return response.IndexOf("ERROR") >= 0;
        }

        static bool IsOKResponse(string response)
        {
            return response.IndexOf("OK") >= 0;
        }

        bool mSetPDUMessageType;
        void SetPDUMessageType()
        {
            // The flag lives on the shared instance, so AT+CMGF=0 is sent only on the first
            // successful connection. Later connections rely on the modem still being in PDU mode.
            if (mSetPDUMessageType)
            {
                return;
            }
            ss_port.Write(Encoding.ASCII.GetBytes("AT+CMGF=0\r"));
            if (!IsOKResponse(GetResponse()))
            {
                throw new Exception("设置为PDU消息失败");
            }
            mSetPDUMessageType = true;
        }

        void SetCenterNumber()
        {
            // The centre number is queried once and then reused on later connections.
            if (!string.IsNullOrEmpty(CenterNumber))
            {
                return;
            }
            //查询短信中心
            ss_port.Write(Encoding.ASCII.GetBytes("AT+CSCA?\r"));
            string response = GetResponse();
            if (response.Length > 0)
            {
                // Takes the 13 characters after the opening quote and plus sign of the +CSCA
                // reply, dropping the "+".
                CenterNumber = response.Substring(response.IndexOf("\"+") + 2, 13);
            }
            else
            {
                throw new Exception("不能获取手机短信中心号");
            }
        }

        void TestATCommand()
        {
            // Up to five attempts are made, and the exception is thrown only after the fifth reply
            // still lacks OK.
            int retriedCount = 5;
            for (int i = 0; i < retriedCount; i++)
            {
                ss_port.Write(Encoding.ASCII.GetBytes("AT\r"));
                var response = GetResponse();
                if (IsOKResponse(response))
                {
                    break;
                }

                if (WaitSend(response))
                {
                    // A ">" prompt means the modem is still waiting for message input from an
                    // earlier exchange; Ctrl-Z ends that input so the next AT can be answered.
                    ss_port.Write(Encoding.ASCII.GetBytes(((char)26).ToString()));
                }

                if (i == retriedCount - 1)
                {
                    throw new Exception("连接短信猫失败");
                }
            }
        }

        /// <summary>
        /// Builds the hex text of an SMS-SUBMIT PDU. The instance field nLength holds the octet
        /// count that AT+CMGS needs.
        /// </summary>
        class PDUencoding
        {
            public string nLength;

            /// <summary>
            /// For example, "A" encodes as bytes 00 41, which gives "0041", and the two-byte length
            /// prefix makes it "020041".
            /// </summary>
            public static string smsPDUEncoded(string srvContent)//短信息内容进行PDU编码

            {
                //采用BigEndianUnicode编码方式进行编码
                Encoding ChineseEncoding = Encoding.BigEndianUnicode;
                string strContent = null;
                byte[] bytContent = ChineseEncoding.GetBytes(srvContent);
                for (int i = 0; i < bytContent.Length; i++)
                {
                    // BitConverter.ToString on one byte yields exactly two uppercase hex digits,
                    // so the string grows two characters per byte.
                    strContent += BitConverter.ToString(bytContent, i, 1);
                }

                //在编码内容前加上编码后的字节长度
                strContent = String.Format("{0:X2}{1}", strContent.Length / 2, strContent);

                return strContent;
            }

            /// <summary>
            /// 短信消息字符串（SMSc）编码
            /// </summary>
            /// <param name="srvCenterNumber">短信中心号码</param>
            /// <returns></returns>
            public static string smsEncodedCenterNumber(string srvCenterNumber)  //SMSc（短消息中心）号码PDU编码

            {
                string strCenterNumber = null;

                int intCenterNumberLength = srvCenterNumber.Length;
                // Swaps each digit pair and pads an odd final digit with F. For example, "12345"
                // becomes "2143F5", then "912143F5" with the type byte, then "04912143F5" with the
                // octet count.
                for (int i = 1; i < intCenterNumberLength; i += 2)
                {
                    strCenterNumber += srvCenterNumber[i];
                    strCenterNumber += srvCenterNumber[i - 1];
                }

                if (intCenterNumberLength % 2 != 0)
                {
                    strCenterNumber += 'F';
                    strCenterNumber += srvCenterNumber[intCenterNumberLength - 1];
                }

                // 91 is the international type-of-address octet. It is counted in the length
                // prefix added next.
                strCenterNumber = String.Format("91{0}", strCenterNumber);
                strCenterNumber = String.Format("{0:X2}{1}", strCenterNumber.Length / 2, strCenterNumber);

                return strCenterNumber;
            }

            /// <summary>
            /// 短信号码编码
            /// </summary>
            /// <param name="srvNumber">手机号码</param>
            /// <returns></returns>
            public static string smsEncodedNumber(string srvNumber) //短信号码编码

            {
                string strNumber = null;
                // Numbers without a leading 86 get it prepended. An input shorter than two
                // characters makes Substring throw.
                if (srvNumber.Substring(0, 2) != "86")
                {
                    srvNumber = String.Format("86{0}", srvNumber);
                }
                //86是中国的国代代码。
                int nNumberLength = srvNumber.Length;
                // For example, "12345" becomes "8612345" and then "682143F5". No length or type
                // prefix is added here, because smsEncodedsms supplies them.
                for (int i = 1; i < nNumberLength; i += 2)
                {
                    strNumber += srvNumber[i];
                    strNumber += srvNumber[i - 1];
                }
                if (nNumberLength % 2 != 0)
                {
                    strNumber += 'F';
                    strNumber += srvNumber[nNumberLength - 1];
                }

                return strNumber;
            }

            /// <summary>
            /// 短信内容完成PDU编码
            /// </summary>
            /// <param name="strCenterNumber">短信中心号码</param>
            /// <param name="strNumber">手机号码</param>
            /// <param name="strSMScontent">短信内容</param>
            /// <returns></returns>
            public string smsEncodedsms(string strCenterNumber, string strNumber, string strSMScontent)
            {
                // Layout after the centre field: PDU type 11, message reference 00, address length
                // 0D (13 digits), type 91, the number, PID 00, DCS 08 (UCS-2), validity period 00,
                // then the length-prefixed user data. The 0D fixes the recipient at 13 digits
                // including the 86 prefix.
                string strSMS = String.Format("{0}11000D91{1}000800{2}",
                    smsEncodedCenterNumber(strCenterNumber), smsEncodedNumber(strNumber), smsPDUEncoded(strSMScontent));
                // D2 pads to at least two digits, so an octet count of 9 is written as "09".
                nLength = String.Format("{0:D2}", (strSMS.Length - smsEncodedCenterNumber(strCenterNumber).Length) / 2);

                return strSMS;
            }
        }

        /// <summary>
        /// 串口操作类
        /// </summary>
        class CommPort
        {
            /// <summary>
            /// 串口的配置参数
            /// </summary>
            public struct DCB
            {
                public int DCBlength;
                public int BaudRate;
                /// <summary>
                /// Bit field of Win32 DCB flags; Open sets only bit 0 (fBinary) and, when parity is
                /// used, bit 1 (fParity).
                /// </summary>
                public uint flags;
                public ushort wReserved;
                public ushort XonLim;
                public ushort XoffLim;
                public byte ByteSize;
                public byte Parity;
                public byte StopBits;
                public char XonChar;
                public char XoffChar;
                public char ErrorChar;
                public char EofChar;
                public char EvtChar;
                public ushort wReserved1;
            }

            /// <summary>
            /// 串口的超时的结构
            /// </summary>
            struct COMMTIMEOUTS
            {
                public int ReadIntervalTimeout;
                public int ReadTotalTimeoutMultiplier;
                public int ReadTotalTimeoutConstant;
                public int WriteTotalTimeoutMultiplier;
                public int WriteTotalTimeoutConstant;
            }

            [StructLayout(LayoutKind.Sequential)]
            struct OVERLAPPED
            {
                public int Internal;
                public int InternalHigh;
                public int Offset;
                public int OffsetHigh;
                public int hEvent;
            }
            /// <summary>
            /// Handles are carried as int throughout this class, and -1 marks an invalid handle.
            /// </summary>
            [DllImport("kernel32.dll")]
            static extern int CreateFile(
                string lpFileName,
                uint dwDesiredAccess,
                int dwShareMode,
                int lpSecurityAttributes,
                int dwCreationDisposition,
                int dwFlagsAndAttributes,
                int hTemplateFile
                );

            [DllImport("kernel32.dll")]
            static extern bool GetCommState(
                int hFile,
                ref DCB lpDCB
                );

            [DllImport("kernel32.dll")]
            static extern bool SetCommState(
                int hFile,
                ref DCB lpDCB
                );

            [DllImport("kernel32.dll")]
            static extern bool GetCommTimeouts(
                int hFile,
                ref COMMTIMEOUTS lpCommTimeouts
                );

            [DllImport("kernel32.dll")]
            static extern bool SetCommTimeouts(
                int hFile,
                ref COMMTIMEOUTS lpCommTimeouts
                );

            [DllImport("kernel32.dll")]
            static extern bool ReadFile(
                int hFile,
                byte[] lpBuffer,
                int nNumberOfBytesToRead,
                ref int lpNumberOfBytesRead,
                ref OVERLAPPED lpOverlapped
                );

            [DllImport("kernel32.dll")]
            static extern bool WriteFile(
                int hFile,
                byte[] lpBuffer,
                int nNumberOfBytesToWrite,
                ref int lpNumberOfBytesWritten,
                ref OVERLAPPED lpOverlapped
                );

            [DllImport("kernel32.dll")]
            static extern bool CloseHandle(
                int hObject
                );

            //外部的参数
            public string PortNum;	      // 串口端口如“COM4”			
            public int BaudRate;	        // 使用波特率,如2400,38400........                
            public byte ByteSize;	        // 每个比特的数据位数如： 7或者8
            public byte Parity;	            // 奇偶方式
            public byte StopBits;	        //停止位如：1表示1位				
            public int ReadTimeout;	        //超时设置	
            public bool Opened;	            //串口打开状态

            //私有变量
            int hComm = INVALID_HANDLE_VALUE;			        //串口句柄

            #region 常量组
            const uint GENERIC_READ = 0x80000000;
            const uint GENERIC_WRITE = 0x40000000;
            const int OPEN_EXISTING = 3;
            const int INVALID_HANDLE_VALUE = -1;
            #endregion



            /// <summary>
            /// 构造函数
            /// </summary>
            public CommPort()
            {
            }

            /// <summary>
            /// 打开串口设备
            /// </summary>							
            public void Open()
            {
                DCB dcb = new DCB();
                COMMTIMEOUTS CommTimeouts = new COMMTIMEOUTS();

                //打开串口
                hComm = CreateFile(PortNum, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);
                if (hComm == INVALID_HANDLE_VALUE)
                {
                    throw new ApplicationException("非法操作，不能打开串口！");
                }
                //得到超时结构
                GetCommTimeouts(hComm, ref CommTimeouts);
                //设置串口超时
                CommTimeouts.ReadTotalTimeoutConstant = ReadTimeout;
                CommTimeouts.ReadTotalTimeoutMultiplier = 0;
                CommTimeouts.WriteTotalTimeoutMultiplier = 0;
                // Zero write constants leave writes without a total timeout.
                CommTimeouts.WriteTotalTimeoutConstant = 0;
                //设置超时
                SetCommTimeouts(hComm, ref CommTimeouts);
                //取得串口参数
                GetCommState(hComm, ref dcb);
                //配置串口参数
                dcb.BaudRate = BaudRate;
                // Clearing flags first also switches off every flow-control bit that GetCommState
                // returned.
                dcb.flags = 0;
                dcb.flags |= 1;			//fBinary
                if (Parity > 0)
                    dcb.flags |= 2;		//fParity        	        
                dcb.Parity = Parity;
                dcb.ByteSize = ByteSize;
                dcb.StopBits = StopBits;
                //设置串口参数
                if (!(SetCommState(hComm, ref dcb)))
                {
                    // The handle is closed when the settings are rejected, but hComm keeps its
                    // value.
                    CloseHandle(hComm);
                    throw new ApplicationException("非法操作，不能打开串口！");
                }
                Opened = true;
            }

            /// <summary>
            /// 关闭串口操作
            /// </summary>
            public void Close()
            {
                if (hComm != INVALID_HANDLE_VALUE)
                {
                    CloseHandle(hComm);
                }
            }

            /// <summary>
            /// 读串口的数据到缓冲区
            /// </summary>
            /// <param name="NumBytes">缓冲区的字节数</param>
            /// <returns>数据缓冲区</returns>
            public byte[] Read(int NumBytes)
            {
                byte[] ReadBytes = new byte[NumBytes];

                if (hComm != INVALID_HANDLE_VALUE)
                {
                    OVERLAPPED ovlCommPort = new OVERLAPPED();
                    int BytesReads = 0;
                    // BytesReads reports how many bytes arrived before the timeout, and only that
                    // prefix of the buffer is returned.
                    ReadFile(hComm, ReadBytes, NumBytes, ref BytesReads, ref ovlCommPort);
                    byte[] data = new byte[BytesReads];
                    Array.Copy(ReadBytes, data, BytesReads);
                    return data;
                }
                else
                {
                    throw new ApplicationException("串口未打开！");
                }
            }

            /// <summary>
            /// 写串口设备
            /// </summary>
            /// <param name="WriteBytes">待写入的字节数组缓冲区	</param>
            public void Write(byte[] WriteBytes)
            {
                if (hComm != INVALID_HANDLE_VALUE)
                {
                    OVERLAPPED ovlCommPort = new OVERLAPPED();
                    int BytesSent = 0;
                    // The zeroed OVERLAPPED goes with the synchronous handle; the result and
                    // BytesSent are not checked.
                    WriteFile(hComm, WriteBytes, WriteBytes.Length, ref BytesSent, ref ovlCommPort);
                    return;
                }
                else
                {
                    throw new ApplicationException("串口未打开！");
                }
            }
        }

        /// <summary>
        /// 字符串和Byte数组转换函数
        /// </summary>
        class HexCon
        {
            //字节数组转为普通字符串（以十六进制方式）
            public static string ByteToString(byte[] InBytes)
            {
                string StringOut = "";
                foreach (byte InByte in InBytes)
                {
                    // Each byte becomes two hex digits and a space, so { 0x81, 0x21 } gives "81 21
                    // ".
                    StringOut += String.Format("{0:X2} ", InByte);
                }
                return StringOut;
            }

            //普通hex格式字符串转为也Byte数组，如“81 21 b2 00 23”
            public static byte[] StringToByte(string InString)
            {
                string[] ByteStrings;

                ByteStrings = InString.Split(" ".ToCharArray());
                byte[] ByteOut;
                // The input is expected to end with a space, as ByteToString produces; the empty
                // piece after it is dropped. For example, "81 21 " splits into three pieces and
                // yields two bytes.
                ByteOut = new byte[ByteStrings.Length - 1];
                for (int i = 0; i < ByteStrings.Length - 1; i++)
                {
                    ByteOut[i] = Convert.ToByte(ByteStrings[i], 16);
                }
                return ByteOut;
            }

        }

    }
}
