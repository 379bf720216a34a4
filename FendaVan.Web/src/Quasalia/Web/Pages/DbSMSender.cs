/*
 * Writes one outgoing message as a row in a SQL Server table instead of sending it. The configured
 * column names map the receiver, content and optional sender onto the row. Send builds a
 * parameterized INSERT with bracket-quoted table and column names and runs it over a connection
 * opened for that call only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Forks.Utils.Data;
using FendaVan.WPFFrameworks;

namespace Quasalia.Web.Pages
{
    public class DbSMSender : ISMSender
    {
        public string Server { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string DbName { get; set; }

        public string TableName { get; set; }

        public string ReceiverField { get; set; }

        public string SenderField { get; set; }

        public string ContentField { get; set; }

        public void Send(ExternalMessage message)
        {
            Send(message.Receiver, message.Sender, message.Content);
        }

        /// <summary>
        /// Brackets each dot-separated part and doubles any "]" inside it, leaving parts already in
        /// brackets untouched; for example "dbo.Sms" becomes "[dbo].[Sms]". A null name is returned
        /// as null.
        /// </summary>
        static string QuoteName(string name)
        {
            if (name == null)
            {
                return name;
            }
            return string.Join(".", name.Split('.').Select(part => part.StartsWith("[") && part.EndsWith("]") ? part : "[" + part.Replace("]", "]]") + "]"));
        }

        void Send(string receiver, string sender, string content)
        {
            // ReceiverField and ContentField are required, and SenderField is optional. If two
            // configured fields share a name, Dictionary.Add throws before any connection is
            // opened.
            if (string.IsNullOrEmpty(ReceiverField))
            {
                throw new Exception("ReceiverField Is Null Or Empty");
            }

            if (string.IsNullOrEmpty(ContentField))
            {
                throw new Exception("ContentField Is Null Or Empty");
            }

            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add(ReceiverField, receiver);
            fields.Add(ContentField, content);
            if (!string.IsNullOrEmpty(SenderField))
            {
                fields.Add(SenderField, sender);
            }

            // The connection string is built from the four credential properties on each call, and
            // the using block disposes it after the single insert.
            using (SqlUtil repository = new SqlUtil(string.Format("Server={0};Database={1};User ID={2};Password={3};", Server, DbName, User, Password)))
            {
                string sql = "insert into {TableName}({Fields}) values({Parameters})";
                string[] keys = fields.Keys.ToArray();
                string[] parameters = new string[keys.Length];
                object[] values = new object[keys.Length];
                for (int i = 0; i < keys.Length; i++)
                {
                    // Each parameter is named "@" plus its column name, and values[i] lines up
                    // with keys[i]. The names are passed joined by ";" in that same order.
                    parameters[i] = "@" + keys[i];
                    values[i] = fields[keys[i]];
                }
                sql = sql.Replace("{Fields}", string.Join(",", keys.Select(QuoteName))).Replace("{Parameters}", string.Join(",", parameters)).Replace("{TableName}", QuoteName(TableName));
                repository.ExecuteNonQuery(sql, string.Join(";", parameters), values);
            }
        }
    }
}
