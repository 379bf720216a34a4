/*
 * Page that queues an import of a W3C extended log file into a chosen web log category. The user
 * picks a category and gives a file path. The file is not uploaded: a client script copies the
 * chosen file name into a text box and removes the file input. Clicking import queues a
 * WebLogImportTask with the category ID and that path, then shows an alert.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using QUASALIA.BaseFunctions.BL;
using QUASALIA.BaseFunctions.BO;
using FendaVan.Web.Pages;
using FendaVan.Web.Pages.Utils;
using FendaVan.WebControls2;
using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.Pages;
using FendaVan.WebPluginFramework.QueueTasks;

namespace Quasalia.Web.Pages.WebLog_
{
    class WebLogUpload : ServerPage
    {
        protected override void InitForm(HtmlForm form)
        {
            var panel = new VLayoutPanel();
            form.Controls.Add(panel);

            panel.Add(new LiteralControl("<h1>W3C扩展日志导入</h1>"));

            var layoutPanel = new TableLayoutPanel(4, 3);
            panel.Add(layoutPanel);
            layoutPanel.Add(0, 1, 0, 1, new SimpleLabel("分类"));
            // A choice box over web log categories; its Value is converted to the category ID on
            // import.
            var category = new ChoiceBox("网站日志分类");
            layoutPanel.Add(1, 2, 0, 1, category);
            layoutPanel.Add(2, 3, 0, 1, new SimpleLabel("服务器本地文件"));
            var place = new PlaceHolder();
            var selectFile = new TextBox();
            place.Controls.Add(selectFile);
            var upload = new FileUpload();
            place.Controls.Add(upload);
            // The TextBox is added to the placeholder just before the FileUpload, so it is the
            // previousSibling. The selected name is copied into it, and the file input is then
            // removed with jQuery, so only the path text reaches the server.
            upload.Attributes["onchange"] = "this.previousSibling.value=this.value;$(this).remove();";
            layoutPanel.Add(3, 4, 0, 1, place);
            var import = new TSButton("导入");
            layoutPanel.Add(0, 4, 1, 2, import);
            import.Click += (sender, e) =>
                {
                    // Without a category there is no ID to convert, so the click fails with an
                    // exception instead of queuing a task.
                    if (category.IsEmpty)
                    {
                        throw new Exception("没有选择分类");
                    }
                    var categoryId = Convert.ToInt64(category.Value);
                    var filePath = selectFile.Text;
                    // The path is passed as typed and is not checked here. The task runs later
                    // from the queue, so the alert only confirms queuing, not a finished import.
                    var task = new WebLogImportTask(categoryId, filePath);
                    QueueTaskService.Add(task);
                    AspUtil.Alert(this, "ok");
                };
        }
    }
}
