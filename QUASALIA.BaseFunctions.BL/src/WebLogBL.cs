/*
 * Turns log file lines into WebLog rows in two steps. ParseLine splits each data line on spaces
 * and maps the parts onto a new WebLog, using the column names from the latest "#Fields:" header,
 * then queues it in a list. SaveParsed adds every queued row to the session and empties the list.
 * Both the field names and the list are static, so every WebLogBL instance shares them and they
 * persist between calls.
 */
using System;
using System.Collections.Generic;

using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Security;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WPFFrameworks.Utils;
using QUASALIA.BaseFunctions.BO;
using System.Runtime.CompilerServices;

namespace QUASALIA.BaseFunctions.BL
{
    [BusinessInterface(typeof(WebLogBL))]
    public interface IWebLogBL : IBaseBL<WebLog>
    {
        //解析指定行数据
        void ParseLine(String line);
        //保存已解析的数据
        void SaveParsed();
    }

    public partial class WebLogBL : BaseBL<WebLog>, IWebLogBL
    {
        public void ParseLine(String line)
        {
            // Header lines never become rows; only a "#Fields:" header changes the column list,
            // and other lines starting with # are skipped.
            if (line.StartsWith("#"))
            {
                ParseFields(line);
                return;
            }
            //解析信息
            String[] ss = line.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
            WebLog wl = new WebLog();
            try
            {
                WebLog.SetValue(wl, mFields, ss);
            }
            catch
            {
                // A line that cannot be parsed ends the import: its unsaved rows are dropped, so a
                // later import does not save them.
                tmpList.Clear();
                throw;
            }
            tmpList.Add(wl);
        }

        private static List<WebLog> tmpList = new List<WebLog>();
        private static String[] mFields;

        private void ParseFields(String line)
        {
            String d = "#Fields:";
            if (!line.StartsWith(d))
            {
                return;
            }
            String l1 = line.Substring(d.Length);
            mFields = l1.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Each call clears the list after adding its rows, so a row is added to the session once.
        /// </summary>
        public void SaveParsed()
        {
            foreach (WebLog log in tmpList)
            {
                Session.AddNew(log);
            }
            tmpList.Clear();
        }
    }

}
