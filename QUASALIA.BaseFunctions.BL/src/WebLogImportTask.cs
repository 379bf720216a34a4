/*
 * Queue task that imports one web log file into a category. It stores the category and the import
 * time on WebLog's static members, feeds each line of the UTF-8 file to IWebLogBL.ParseLine, saves
 * parsed rows in batches, and saves once more at the end for the remainder.
 */
using System;
using System.Text;
using FendaVan.WebPluginFramework.QueueTasks;
using QUASALIA.BaseFunctions.BO;
using FendaVan.WebPluginFramework;
using Forks.EnterpriseServices.BusinessInterfaces;
using System.IO;

namespace QUASALIA.BaseFunctions.BL
{
    public partial class WebLogImportTask : QueueTaskBase
    {
        private long mCategoryID;
        private String mFile;

        public WebLogImportTask(long categoryID, String file)
        {
            mCategoryID = categoryID;
            mFile = file;
        }

        protected override bool SingleTaskInQueue
        {
            get
            {
                return true;
            }
        }

        public override void Execute(QueueTaskContext context)
        {
            WebLog.SCategoryID = mCategoryID;
            WebLog.SImportTime = BLContext.Now;
            IWebLogBL bl = BIFactory.Create<IWebLogBL>();
            String line;
            int i = 0;
            if (!File.Exists(mFile))
            {
                throw new Exception("文件" + mFile + "不存在");
            }
            using (StreamReader sr = new StreamReader(mFile, Encoding.UTF8, true))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    bl.ParseLine(line);
                    // i starts at 0, so the first save comes after 51 lines. After each reset and
                    // increment, the later saves come every 50 lines.
                    if (i == 50)
                    {
                        bl.SaveParsed();
                        i = 0;
                    }
                    i++;
                }
            }
            bl.SaveParsed();
        }

        public override string Name
        {
            get { return "Web日志导入"; }
        }
    }
}
