/*
 * Uploads one file into the document folder named by the ID query parameter. The folder is loaded
 * in InitForm and an exception is raised if it does not exist. On submit the posted file's name,
 * size, bytes and content type, together with the remark, are copied into a new DocFile. That
 * DocFile is inserted through IDocFileBL.
 */
using System;
using QUASALIA.BaseFunctions.BO;
using System.Web.UI.HtmlControls;
using FendaVan.WebControls2;
using System.Web.UI.WebControls;
using QUASALIA.BaseFunctions.BL;
using Forks.EnterpriseServices.BusinessInterfaces;

namespace FendaVan.Web.Pages.DocFile_
{
    class UploadFile : AppBasePage
    {
        private FileUpload fileUpload;
        private TextBox remark;
        private DocFolder docFolder;

        protected override void InitForm(HtmlForm form)
        {
            IDocFolderBL bl = BIFactory.Create<IDocFolderBL>();
            // long.Parse throws if the ID parameter is missing or not numeric.
            docFolder =  bl.Load(long.Parse(Request.QueryString["ID"]));
            if (docFolder == null) 
            {
                throw new Exception("您所选取的文档目录不存在");
            }
    
            TableLayoutPanel table = new TableLayoutPanel(2, 4);
            form.Controls.Add(table);
            table.Add<SimpleLabel>(0, 1, 0, 1, new SimpleLabel("选择文件"));
            fileUpload = table.Add<FileUpload>(1, 2, 0, 1, new FileUpload());

            table.Add<SimpleLabel>(0, 1, 2, 3, new SimpleLabel("摘要",4));
            remark = table.Add<DFTextBox>(1, 2, 2, 3, Utils.InputCreator.DFTextBoxFromRemark);

            TSButton btn = table.Add<TSButton>(1, 2, 3, 4, new TSButton("确定"));
            btn.Click += delegate(object sender, EventArgs e) {
                DocFile doc = new DocFile();
                // Keeps only the part after the last backslash: "C:\docs\a.txt" becomes "a.txt".
                // With no backslash, k is -1 and the whole name is kept.
                int k = fileUpload.PostedFile.FileName.LastIndexOf("\\");
                doc.FileName = fileUpload.PostedFile.FileName.Substring(k + 1, fileUpload.PostedFile.FileName.Length - (k+1));
                if (string.IsNullOrEmpty(doc.FileName))
                {
                    throw new Exception("你必须选择一个文件上传");
                }
                doc.Size = fileUpload.PostedFile.ContentLength;
                // 3145728 is 3 × 1024 × 1024, the 3M limit named in the message; anything larger
                // is rejected before the buffer is allocated.
                if (doc.Size > 3145728)
                {
                    throw new Exception("上传文件大小不能超出3M");
                }
                doc.Data = new byte[doc.Size];
                // The buffer is sized from ContentLength and filled from the posted stream
                // starting at offset 0.
                fileUpload.PostedFile.InputStream.Read(doc.Data, 0, doc.Size);
                doc.ContentType = fileUpload.PostedFile.ContentType;
                doc.Remark = remark.Text;
                // Links the new file to the folder loaded in InitForm.
                doc.DocFolder_ID = docFolder.ID;

                IDocFileBL docFileBL = BIFactory.Create<IDocFileBL>();
                docFileBL.Insert(doc);

                // Runs only after Insert has returned, so it is reached only when the save did not
                // throw.
                Utils.DialogUtil.SetCachedObj(this, true);
            };
        }
    }
}
