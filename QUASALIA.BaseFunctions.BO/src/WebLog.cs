/*
 * Fills WebLog entities from a web server access log, where each property carrying a LogField
 * attribute is bound to a log field name such as "c-ip" or "sc-bytes". On the first SetValue call,
 * InitSetMethods reflects over the class once and builds two static tables shared by all
 * instances: a setter per field name that converts the raw text to the property's type, and the
 * matching PropertyInfo for the reflection fallbacks. A caller sets the static SCategoryID (and
 * optionally SImportTime), constructs each WebLog, then passes the parsed field names and values
 * to SetValue. WebLogCategory_ID and ImportTime come from those statics, not from the log line.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;

namespace QUASALIA.BaseFunctions.BO
{
    /// <summary>
    /// 对应数据库中的Table：WebLog
    /// </summary>
    [Serializable()]
    [DFClass()]
    [LogicName("网站日志")]
    public class WebLog : Base
    {

        /// <summary>
        /// 静态导入时间，用于批量导入
        /// </summary>
        public static DateTime? SImportTime { get; set; }

        /// <summary>
        /// 静态分类Id，用于批量导入
        /// </summary>
        public static long? SCategoryID { get; set; }

        public WebLog()
        {
            // Every instance built while SImportTime is set gets that same import time, so a batch
            // shares one value; when it is null, each instance falls back to BLContext.Now.
            ImportTime = SImportTime ?? BLContext.Now;
            // SCategoryID must be assigned before any WebLog is created: when it is null, .Value
            // throws InvalidOperationException and construction fails.
            WebLogCategory_ID = SCategoryID.Value;
        }
        /// <summary>
        /// Maps a LogField name to a setter that converts the raw text and assigns it to the given
        /// entity; it stays null until InitSetMethods runs, and SetValue uses that null as its "not
        /// yet built" check.
        /// </summary>
        private static Dictionary<string, Action<WebLog, string, string>> setMethods;
        /// <summary>
        /// Uses the same keys as setMethods and maps each one to its PropertyInfo; only the generic
        /// fallback setters read it, looking it up by the field argument they receive.
        /// </summary>
        private static Dictionary<string, PropertyInfo> fieldInfos;
        /// <summary>
        /// Builds both tables by walking the public properties of WebLog; it replaces any existing
        /// dictionaries, so calling it again rebuilds them from scratch.
        /// </summary>
        private static void InitSetMethods()
        {
            setMethods = new Dictionary<string, Action<WebLog, string, string>>();
            fieldInfos = new Dictionary<string, PropertyInfo>();
            Type type = typeof(WebLog);
            foreach (var prop in type.GetProperties())
            {
                // Properties without a LogField attribute, such as WebLogCategory_ID and
                // ImportTime, are skipped and can never be set through SetValue.
                var attrs = prop.GetCustomAttributes(typeof(LogFieldAttribute), true);
                if (attrs.Length == 0)
                {
                    continue;
                }
                // Only the first LogField attribute is used, so its Field string becomes the key
                // for this property in both tables.
                var attr = (LogFieldAttribute)attrs[0];
                // Dictionary.Add throws ArgumentException if two properties declare the same
                // LogField name, which stops the whole initialization.
                fieldInfos.Add(attr.Field, prop);
                // The setter is chosen by property type; a LogField property of any type other
                // than string, long/long? or DateTime/DateTime? gets a fieldInfos entry but no
                // setter, so SetValue would throw KeyNotFoundException for its field.
                if (prop.PropertyType == typeof(string))
                {
                    #region 字符串

                    // The named string properties are assigned directly, without reflection, and
                    // store the value verbatim, so a "-" arrives in the property as the text "-".
                    if (prop.Name == "ClientIP")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.ClientIP = value;
                        });
                    }
                    else if (prop.Name == nameof(Cookie))
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.Cookie = value;
                        });
                    }
                    else if (prop.Name == "Host")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.Host = value;
                        });
                    }
                    else if (prop.Name == "Method")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.Method = value;
                        });
                    }
                    else if (prop.Name == "ProtocolStatus")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.ProtocolStatus = value;
                        });
                    }
                    else if (prop.Name == "ProtocolSubStatus")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.ProtocolSubStatus = value;
                        });
                    }
                    else if (prop.Name == "ProtocolVersion")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.ProtocolVersion = value;
                        });
                    }
                    else if (prop.Name == "Referrer")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.Referrer = value;
                        });
                    }
                    else if (prop.Name == "ServerIP")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.ServerIP = value;
                        });
                    }
                    else if (prop.Name == "ServerName")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.ServerName = value;
                        });
                    }
                    else if (prop.Name == "ServerPort")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.ServerPort = value;
                        });
                    }
                    else if (prop.Name == "ServiceName")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.ServiceName = value;
                        });
                    }
                    else if (prop.Name == "URIQuery")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.URIQuery = value;
                        });
                    }
                    else if (prop.Name == "URIStem")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.URIStem = value;
                        });
                    }
                    else if (prop.Name == "UserAgent")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.UserAgent = value;
                        });
                    }
                    else if (prop.Name == "UserName")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.UserName = value;
                        });
                    }
                    else if (prop.Name == "Win32Status")
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            log.Win32Status = value;
                        });
                    }
                    else
                    {
                        // Fallback for any other string property: it goes through reflection via
                        // fieldInfos and leaves the property untouched when the value is "-".
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            if (value != "-")
                            {
                                fieldInfos[field].SetValue(log, value, null);
                            }
                        });
                    }

                    #endregion
                }
                else if (prop.PropertyType == typeof(long?) || prop.PropertyType == typeof(long))
                {
                    #region 长整数

                    // For the numeric fields, a "-" leaves the long? property at null; any other
                    // text goes through Convert.ToInt64, which throws FormatException on
                    // non-numeric text and OverflowException beyond the Int64 range.
                    if (prop.Name == nameof(ReceivedBytes))
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            if (value != "-")
                            {
                                // For example, a "cs-bytes" value of "5120" sets ReceivedBytes to
                                // 5120.
                                log.ReceivedBytes = Convert.ToInt64(value);
                            }
                        });
                    }
                    else if (prop.Name == nameof(SentBytes))
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            if (value != "-")
                            {
                                log.SentBytes = Convert.ToInt64(value);
                            }
                        });
                    }
                    else if (prop.Name == nameof(TimeTaken))
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            if (value != "-")
                            {
                                log.TimeTaken = Convert.ToInt64(value);
                            }
                        });
                    }
                    else
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            if (value != "-")
                            {
                                // Reflection fallback for any other long or long? property; the
                                // boxed Int64 is assigned through fieldInfos, and a "-" leaves the
                                // property unchanged.
                                fieldInfos[field].SetValue(log, Convert.ToInt64(value), null);
                            }
                        });
                    }

                    #endregion
                }
                else if (prop.PropertyType == typeof(DateTime) || prop.PropertyType == typeof(DateTime?))
                {
                    #region 日期时间

                    // Convert.ToDateTime parses using the current culture, so the accepted date
                    // text depends on the culture of the process.
                    if (prop.Name == nameof(Date))
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            if (value != "-")
                            {
                                log.Date = Convert.ToDateTime(value);
                            }
                        });
                    }
                    else if (prop.Name == nameof(Time))
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            // Time stores a full date and time: the day comes from log.Date and
                            // the clock part from the value, e.g. a Date of day D with a value
                            // "08:15:30" gives D at 08:15:30. This needs "date" to appear before
                            // "time" in the fields array; otherwise log.Date is still
                            // default(DateTime) and Time lands on DateTime.MinValue's day.
                            var date = Convert.ToDateTime(log.Date.ToString("yyyy-MM-dd") + " " + value);
                            log.Time = date;
                        });
                    }
                    else
                    {
                        setMethods.Add(attr.Field, (log, field, value) =>
                        {
                            if (value != "-")
                            {
                                // Reflection fallback for any other DateTime or DateTime?
                                // property, skipping "-".
                                fieldInfos[field].SetValue(log, Convert.ToDateTime(value), null);
                            }
                        });
                    }

                    #endregion
                }
            }
        }
        /// <summary>
        /// 为日志实体赋值
        /// </summary>
        /// <param name="fields">日志分的字段名</param>
        /// <param name="values">日志分的值</param>
        public static void SetValue(WebLog log, string[] fields, string[] values)
        {
            // The tables are built lazily on the first call and reused by every later call.
            if (setMethods == null)
            {
                InitSetMethods();
            }
            // fields and values are paired by index. values must be at least as long as fields,
            // and any extra values are ignored.
            for (int i = 0; i < fields.Length; i++)
            {
                // Each field name must match a LogField name declared on this class exactly
                // (Dictionary default, case-sensitive); an unknown name makes the indexer throw
                // KeyNotFoundException. The name itself is passed to the setter so the reflection
                // fallbacks can find their PropertyInfo.
                setMethods[fields[i]](log, fields[i], values[i]);
            }
        }

        /// <summary>
        /// Filled only by the constructor from SCategoryID, never from a log line.
        /// </summary>
        [LogicName("日志分类")]
        public long WebLogCategory_ID { get; set; }

        /// <summary>
        /// Filled only by the constructor, from SImportTime or BLContext.Now.
        /// </summary>
        [LogicName("导入时间")]
        public DateTime ImportTime { get; set; }

        /// <summary>
        /// Set from the "date" field and read again by the "time" setter to build Time.
        /// </summary>
        [LogicName("日期")]
        [LogField("date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Holds the combined date and time built by the "time" setter, not just a clock value.
        /// </summary>
        [LogicName("时间")]
        [LogField("time")]
        public DateTime Time { get; set; }

        [LogicName("客户端IP地址")]
        [LogField("c-ip")]
        public string ClientIP { get; set; }

        [LogicName("用户名")]
        [LogField("cs-username")]
        public string UserName { get; set; }

        [LogicName("服务名")]
        [LogField("s-sitename")]
        public string ServiceName { get; set; }

        [LogicName("服务器名")]
        [LogField("s-computername")]
        public string ServerName { get; set; }

        [LogicName("服务器IP地址")]
        [LogField("s-ip")]
        public string ServerIP { get; set; }

        /// <summary>
        /// Kept as text, unlike the byte counts, so a "-" is stored as is.
        /// </summary>
        [LogicName("服务器端口")]
        [LogField("s-port")]
        public string ServerPort { get; set; }

        [LogicName("方法")]
        [LogField("cs-method")]
        public string Method { get; set; }

        [DbColumn(Length = 4000)]
        [LogicName("URI资源")]
        [LogField("cs-uri-stem")]
        public string URIStem { get; set; }

        [DbColumn(Length = 4000)]
        [LogicName("URI查询")]
        [LogField("cs-uri-query")]
        public string URIQuery { get; set; }

        /// <summary>
        /// The status codes are stored as strings, so no numeric conversion takes place and a "-"
        /// is kept verbatim.
        /// </summary>
        [DbColumn(Length = 4000)]
        [LogicName("协议状态")]
        [LogField("sc-status")]
        public string ProtocolStatus { get; set; }

        [DbColumn(Length = 4000)]
        [LogicName("协议子状态")]
        [LogField("sc-substatus")]
        public string ProtocolSubStatus { get; set; }

        [DbColumn(Length = 4000)]
        [LogicName("Win32状态")]
        [LogField("sc-win32-status")]
        public string Win32Status { get; set; }

        /// <summary>
        /// Nullable, so a "-" in "sc-bytes" leaves it null rather than zero.
        /// </summary>
        [LogicName("发送的字节数")]
        [LogField("sc-bytes")]
        public long? SentBytes { get; set; }

        [LogicName("接收的字节数")]
        [LogField("cs-bytes")]
        public long? ReceivedBytes { get; set; }

        /// <summary>
        /// Nullable; a "-" in "time-taken" leaves it null.
        /// </summary>
        [LogicName("所用时间")]
        [LogField("time-taken")]
        public long? TimeTaken { get; set; }

        [DbColumn(Length = 4000)]
        [LogicName("协议版本")]
        [LogField("cs-version")]
        public string ProtocolVersion { get; set; }

        [DbColumn(Length = 4000)]
        [LogicName("主机")]
        [LogField("cs-host")]
        public string Host { get; set; }

        /// <summary>
        /// The field name includes the parentheses, "cs(User-Agent)", and SetValue must receive it
        /// in exactly that form.
        /// </summary>
        [DbColumn(Length = 4000)]
        [LogicName("用户代理")]
        [LogField("cs(User-Agent)")]
        public string UserAgent { get; set; }

        [DbColumn(Length = 4000)]
        [LogicName("Cookie")]
        [LogField("cs(Cookie)")]
        public string Cookie { get; set; }

        /// <summary>
        /// Bound to "cs(Referrer)", and a "-" is stored as the text "-" because this property has
        /// its own named setter.
        /// </summary>
        [DbColumn(Length = 4000)]
        [LogicName("引用站点")]
        [LogField("cs(Referrer)")]
        public string Referrer { get; set; }
    }
}
