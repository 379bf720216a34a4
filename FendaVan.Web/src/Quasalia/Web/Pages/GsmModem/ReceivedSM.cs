/*
 * Turns the text returned by AT+CMGL in PDU mode into message objects. ParseList pairs each +CMGL
 * header line with the PDU line after it. ParsePlace reads the storage index from the header.
 * ParseContent walks the PDU as hex text, extracting the service-centre and sender numbers, the
 * timestamp and the text, and decodes the text as UCS-2 or as packed GSM 7-bit according to the
 * coding-scheme byte.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Quasalia.Web.Pages.GsmModem
{
    /// <summary>
    /// 短信猫读取SIM卡中的所有短信，
    /// 上层应用处理完短信后，应调用删除短信
    /// </summary>
    public class ReceivedSM
    {
        public int Place { get; set; }

        public string Content { get; set; }

        public string SenderNumber { get; set; }

        /// <summary>
        /// 根据短信猫返回的短信字符串解析成收到的短信 
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static List<ReceivedSM> ParseList(string results)
        {
            List<ReceivedSM> sms = new List<ReceivedSM>();
            // Splitting on CRLF with empty entries removed leaves one element per non-blank line
            // of the modem reply.
            string[] items = results.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            string firstLine = string.Empty;
            int count = items.Length;
            for (int i = 0; i < count; i++)
            {
                string item = items[i];
                // A line is parsed as a PDU only when the line before it starts with +CMGL. The
                // last line is never parsed, so the reply's final status line must follow the last
                // PDU.
                if (i < count-1 && firstLine.StartsWith("+CMGL"))
                {
                    ReceivedSM sm = new ReceivedSM();
                    sm.ParsePlace(firstLine);
                    sm.ParseContent(item);         
                    sms.Add(sm);
                }
                firstLine = item;
            }
            return sms;
        }

        public void ParsePlace(string firstLine)
        {
            string[] items = firstLine.Split(new char[] { ',', ':' }, StringSplitOptions.RemoveEmptyEntries);
            // For example, "+CMGL: 3,1,,24" splits into "+CMGL", " 3", "1" and "24", and
            // Convert.ToInt32 accepts " 3" as 3.
            Place = Convert.ToInt32(items[1]);
        }

        /// <summary>
        /// 将短信中心号码和接收号码的编码字符串反解码为号码串
        /// </summary>
        /// <param name="encoded"></param>
        /// <returns></returns>
        static string GetMobileNumber(string encoded)
        {
            StringBuilder builder = new StringBuilder();
            // Reverses the digit-pair swap used by PDUencoding. For example, "682143F5" becomes
            // "8612345F", then "12345F", then "12345".
            for (int i = 0; i < encoded.Length / 2; i++)
            {
                builder.Append(encoded[i * 2 + 1]);
                builder.Append(encoded[i * 2]);
            }
            string number = builder.ToString();
            if (number.StartsWith("86"))
            {
                number = number.Substring(2);
            }
            if (number.EndsWith("F"))
            {
                number = number.Substring(0, number.Length - 1);
            }
            
            return number;
        }

        /// <summary>
        /// 中文解码
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        static string DecodingChinese(string message)
        {
            int byteCount = message.Length / 2;
            byte[] bytes = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                // Every two hex digits form one byte, and the bytes are read as UTF-16 big-endian,
                // matching DCS 08.
                bytes[i] = Convert.ToByte(message.Substring(i * 2, 2), 16);
            }
            Encoding encoding = Encoding.BigEndianUnicode;
            return encoding.GetString(bytes);
        }

        public string CenterNumber { get; set; }

        public bool ChineseEncoding { get; set; }
        /// <summary>
        /// 解码7位编码的消息内容
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        static string DecodingBit7(string s)
        {
            int startIndex = 0;
            int nextStartIndex = 0;
            StringBuilder strBuilder = new StringBuilder();

            for (int i = 0; i < s.Length; i += 2)
            {
                byte b = byte.Parse(s.Substring(i, 2),
                    System.Globalization.NumberStyles.AllowHexSpecifier);
                // Unpacks septets. For "E834", 0xE8 gives 0x68 and carries 1, then (0x34 << 1 | 1)
                // & 0x7F gives 0x69.
                strBuilder.Append((((b << startIndex) | nextStartIndex) & 0x7f).ToString("X2"));  //取7位     
                nextStartIndex = b >> (7 - startIndex) ;                                           //取剩余的位，留给下一个字符 
                startIndex++;
                // Every seven packed bytes hold eight septets, so after the seventh byte the
                // carried bits form one extra septet.
                if (startIndex == 7)
                {
                    strBuilder.Append(nextStartIndex.ToString("X2"));
                    startIndex = 0;
                    nextStartIndex = 0;
                }
            }

            string str = strBuilder.ToString();
            byte[] b2 = new byte[str.Length / 2];
            for (int i = 0; i < str.Length; i += 2)
            {
                b2[i / 2] = byte.Parse(str.Substring(i, 2),
                    System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            StringBuilder text = new StringBuilder();
            foreach (byte septet in b2)
            {
                // Each septet value, from 0 to 127, indexes the alphabet table directly.
                text.Append(Gsm7Alphabet[septet]);
            }
            return text.ToString();
        }

        /// <summary>
        /// GSM 7位缺省字母表（3GPP TS 23.038 基本表），下标为7位编码值
        /// </summary>
        const string Gsm7Alphabet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001bÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?"
            + "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

        /// <summary>
        /// 解析短信的PDU字符串
        /// </summary>
        public void ParseContent(string message)
        {            
            int pos = 0;
            // The first octet counts the centre-number octets including its type byte; for
            // example, 08 means 16 hex characters follow.
            int centerNumberEncodedLength = Convert.ToInt32(message.Substring(pos, 2), 16) * 2;//中心号码编码占用的总长度
            pos += 2;//跳过数据头

            // The extra 2 skips the centre number's type-of-address octet, so only the digit pairs
            // are decoded.
            string centerNumberEncode = message.Substring(pos + 2, centerNumberEncodedLength - 2);
            CenterNumber = GetMobileNumber(centerNumberEncode);
            pos += centerNumberEncodedLength;//跳过中心号码的实际长度

            //[PDU Type]
            pos += 2;            
            int senderNumberDigitCount = Convert.ToInt32(message.Substring(pos, 2), 16);//发送者号码的位数
            // True only for an odd digit count, which rounds up to the padded even length; for
            // example, 11 digits occupy 12 hex characters.
            if (senderNumberDigitCount / 2 < (senderNumberDigitCount + 1) / 2)
            {
                senderNumberDigitCount++;
            }
            pos += 2;//[Originating Address»Address Length]
            pos += 2;//[Originating Address»Type of Address]

            string senderNumberEncoded = message.Substring(pos, senderNumberDigitCount);
            SenderNumber = GetMobileNumber(senderNumberEncoded);

            pos += senderNumberDigitCount;
            pos += 2;//[Message»Protocol Identifier]

            // Only a coding scheme of exactly 08 is treated as UCS-2; every other value is decoded
            // as 7-bit.
            ChineseEncoding = (message.Substring(pos, 2) == "08");//[Message»Data Coding Scheme]
            pos += 2;

            //12080512214220
            string dateTime = message.Substring(pos, 12);            
            // Each field's two digits are stored swapped, so hex "32" reads as 23, and the year is
            // placed in the 2000s.
            int year = int.Parse(new string(new char[] { '2', '0', dateTime[1], dateTime[0] }));
            int month = int.Parse(new string(new char[] { dateTime[3], dateTime[2] }));
            int day = int.Parse(new string(new char[] { dateTime[5], dateTime[4] }));
            int hour = int.Parse(new string(new char[] { dateTime[7], dateTime[6] }));
            int minute = int.Parse(new string(new char[] { dateTime[9], dateTime[8] }));
            int second = int.Parse(new string(new char[] { dateTime[11], dateTime[10] }));
            Time = new DateTime(year, month, day, hour, minute, second);

            pos += 12;//接收时间
            // The time-zone octet is skipped and not applied to Time.
            pos += 2;//时区

            int length = Convert.ToInt32(message.Substring(pos, 2), 16);//[Message»User Data Length]
            pos += 2;
            if (ChineseEncoding)
            {
                Content = DecodingChinese(message.Substring(pos));
            }
            else
            {
                // In 7-bit mode the user data length counts septets, and cutting the text to that
                // length drops the extra septet that unpacking can produce at the end.
                Content = DecodingBit7(message.Substring(pos)).Substring(0, length);
            }
        }

        public DateTime Time { get; set; }
    }
}
