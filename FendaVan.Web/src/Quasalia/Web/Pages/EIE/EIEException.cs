/*
 * Exception for nonzero result codes of the EIE short-message interface; EIESMSender.CheckResult
 * throws it. The code is stored, and the Message property maps each known negative code to a fixed
 * text. Unknown codes get a generic text with the code appended.
 */
using System;

namespace Quasalia.Web.Pages.EIE
{
    /// <summary>
    /// EIE编程出错
    /// </summary>
    public class EIEException : Exception
    {
        /// <summary>
        /// The raw result code; the base Exception is built without a message, so Message is
        /// computed from this value alone.
        /// </summary>
        private int mCode;

        public EIEException(int code)
        {
            mCode = code;
        }

        /// <summary>
        /// Overridden so that ToString and logs show the mapped text rather than the default
        /// Exception message.
        /// </summary>
        public override string Message
        {
            get
            {
                // Each case returns a fixed string; for example, -1061 yields the "not logged in"
                // text.
                switch (mCode)
                {
                    case -1001:
                        return "接口没有初始化";
                    case -1002:
                        return "连接短信平台数据库失败";
                    case -1005:
                        return "参数不合法";
                    case -1007:
                        return "空间不够";
                    case -1009:
                        return "不合法的对象";
                    case -1013:
                        return "已经初始化";
                    case -1014:
                        return "没有更多的查询结果";
                    case -1015:
                        return "没有获得短信";
                    case -1016:
                        return "内部异常";
                    case -1019:
                        return "不合法的指针";
                    case -1020:
                        return "没有USSD会话请求";
                    case -1031:
                        return "源地址不合法";
                    case -1032:
                        return "目的地址不合法";
                    case -1033:
                        return "短信内容不合法";
                    case -1034:
                        return "状态报告设置不合法";
                    case -1035:
                        return "业务类型不合法";
                    case -1036:
                        return "资费类别不合法";
                    case -1037:
                        return "资费代码不合法";
                    case -1041:
                        return "USSD会话标识不合法";
                    case -1042:
                        return "USSD用户号码不合法";
                    case -1043:
                        return "USSD消息类型不合法";
                    case -1044:
                        return "USSD计费类型不合法";
                    case -1045:
                        return "USSD计费费率不合法";
                    case -1046:
                        return "USSD计费号码不合法";
                    case -1050:
                        return "不合法的SMType";
                    case -1051:
                        return "不合法的MessageID";
                    case -1052:
                        return "不合法的DestAddrType";
                    case -1053:
                        return "用户的流量已经超过最大限制";
                    case -1054:
                        return "用户不存在";
                    case -1055:
                        return "用户流量设置错误";
                    case -1056:
                        return "系统内部错误";
                    case -1057:
                        return "系统其他错误";
                    case -1058:
                        return "WAP Push短信错误";
                    case -1059:
                        return "用户密码错误";
                    case -1060:
                        return "初始化参数不匹配";
                    case -1061:
                        return "未登录";
                    // Any code not listed above, such as -1003, returns the generic text followed
                    // by the number, so the code is never lost.
                    default:
                        return "EIE系统未定义的错误码" + mCode.ToString();
                }
            }
        }
    }
}
