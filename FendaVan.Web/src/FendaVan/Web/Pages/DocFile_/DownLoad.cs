/*
 * Serves a stored document, looked up by the ID query parameter, either as a download or for
 * viewing in the browser. If a Range header is present, only the requested byte span is copied out
 * of the document data and a 206 response with Content-Range is sent. The Download query parameter
 * chooses the mode. Viewing is allowed only for image and text content types, and text is sent
 * byte-wise HTML-encoded inside a TextArea.
 */
using System;
using System.Text;
using FendaVan.WebPluginFramework.Pages;
using Forks.EnterpriseServices.DomainObjects2;
using System.Data;
using QUASALIA.BaseFunctions.BO;
using System.IO;
using Forks.EnterpriseServices.BusinessInterfaces;
using QUASALIA.BaseFunctions.BL;
using FendaVan.WPFFrameworks;

namespace FendaVan.Web.Pages.DocFile_
{
    class DownLoad : SimplePage
    {
        /// <summary>
        /// 如果需要下载，则为true，否则为浏览器中显示
        /// </summary>
        private bool mDownload;

        protected override void OnLoad(EventArgs e)
        {
            mDownload = !string.IsNullOrEmpty(Request.QueryString["Download"]);

            IDocFileBL bl = BIFactory.Create<IDocFileBL>();
            // long.Parse throws if the ID parameter is missing or not numeric.
            DocFile doc = bl.Load(long.Parse(Request.QueryString["ID"]));
            if (doc == null) 
            {
                throw new Exception("所要下载的文件不存在");
            }

            Response.Clear();
            Response.ClearContent();

            long start = 0;
            // Without a Range header the whole document is sent, from byte 0 to Size - 1.
            long end = doc.Size - 1;
            byte[] data = doc.Data;
            string range = Request.Headers["Range"];
            if (!string.IsNullOrEmpty(range))
            {
                // Takes the text after the last '=' and splits it on '-'. For example,
                // "bytes=100-199" on a 1000-byte file gives start 100 and end 199, so data holds
                // 100 bytes and the header reads "bytes 100-199/1000". "bytes=100-" leaves end at
                // 999.
                string[] bits = range.Substring(range.LastIndexOf("=")+1).Split('-');
                if(bits[0].Length>0)
                {
                    start = Convert.ToInt64(bits[0]);
                }
                if (bits.GetUpperBound(0) >= 1 && !string.IsNullOrEmpty(bits[1]))
                {
                    end = Convert.ToInt64(bits[1]);
                }
                // An end past the file is clamped to the last byte.
                if (end >= doc.Size)
                {
                    end = doc.Size - 1;
                }
                data = new byte[end - start + 1];
                Array.Copy(doc.Data, start, data, 0, data.Length);
                Response.StatusCode = 206; //Partial Content
                Response.StatusDescription = "Partial Content";
                Response.AppendHeader("Content-Range", "bytes " + start + "-" + end + "/" + doc.Size);
            }
     
            //条件成熟，开始输出
            if (mDownload)
            {
                //弹出下载窗口
                Response.AppendHeader("Content-disposition", "attachment; filename=" + System.Web.HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(doc.FileName)));
                Response.ContentType = "application/octet-stream";
                Response.BinaryWrite(data);
            }
            else 
            {
                // A content type that starts with neither image/ nor text/ raises an exception
                // instead of being shown.
                bool bImg = doc.ContentType.StartsWith("image/");
                bool bText = doc.ContentType.StartsWith("text/");
                if (!bText && !bImg)
                {
                    throw new Exception("不能查看的文件类型");
                }
                if (bImg)
                {
                    Response.ContentType = doc.ContentType;
                }
                if (bText) 
                {
                    Response.Write("<TextArea style='width:100%;height:100%'>");
                    // The text branch writes the full doc.Data, encoded; the range slice in data
                    // is used by the image branch.
                    Response.BinaryWrite(HtmlEncodeBytes(doc.Data));
                }
                else
                {
                    Response.BinaryWrite(data);
                }
                if (bText)
                {
                    Response.Write("</TextArea>");
                }
            }
            // Ends the response, so nothing from later page processing is appended to the file
            // bytes.
            Response.End();
        }

        /// <summary>
        /// 将文本内容中的HTML特殊字符按字节转换为实体，保留其余字节不变
        /// </summary>
        private static byte[] HtmlEncodeBytes(byte[] data)
        {
            // Only the ASCII bytes for '<', '>' and '&' are replaced, so multi-byte UTF-8
            // sequences, whose bytes are all 0x80 or above, pass through unchanged. For example,
            // "a<b" becomes "a&lt;b". The stream grows past its initial capacity when entities
            // expand the data.
            using (MemoryStream ms = new MemoryStream(data.Length))
            {
                foreach (byte b in data)
                {
                    string entity = b == '<' ? "&lt;" : b == '>' ? "&gt;" : b == '&' ? "&amp;" : null;
                    if (entity == null)
                    {
                        ms.WriteByte(b);
                    }
                    else
                    {
                        byte[] e = Encoding.ASCII.GetBytes(entity);
                        ms.Write(e, 0, e.Length);
                    }
                }
                return ms.ToArray();
            }
        }
    }
}
