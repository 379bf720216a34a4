/*
 * Shows one bulletin read-only. BuildBody lays out an empty iframe, followed by the creator name,
 * creation date and check date. AppToUI sets the page title from the subject. OnPreRender puts the
 * HTML content into a hidden field, and a startup script writes that field into the iframe and
 * then sizes the frame to the height of its content. InitRights is overridden with an empty body.
 */
using System;
using Forks.EnterpriseServices.BusinessInterfaces;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Forks.Utils.TypeConverter;
using FendaVan.WebControls2;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace FendaVan.Web.Pages.Bulletin_
{
    /// <summary>
    /// 公告：命名无ilst，便于安全访问过滤。
    /// </summary>
    class BulletinView : BaseDmoViewPage<Bulletin, IBulletinBL>
    {
        protected override void BuildBody(HtmlForm form)
        {
			VLayoutPanel vPanel = new VLayoutPanel();
            form.Controls.Add(vPanel);
            // The frame starts empty. The startup script registered in OnPreRender finds it by the
            // name iframeContent and fills it, so the name must match the script.
            vPanel.Add(new LiteralControl("<iframe width='100%' FRAMEBORDER='0' SCROLLING='NO' name=\"iframeContent\" id=\"iframeContent\"></iframe>"));

			HLayoutPanel hp = new HLayoutPanel();
			vPanel.Add(hp);
			hp.Add(dFContainer.CreateLabelFor("CreateUser_Name", 2));
			hp.Add(dFContainer.Add(new DFValueLabel(), "CreateUser_Name"));
			hp.Add(dFContainer.CreateLabelFor("CreateDate", 2));
			hp.Add(dFContainer.Add(new DFValueLabel(), "CreateDate"));
			hp.Add(dFContainer.CreateLabelFor("CheckDate", 2));
            hp.Add(dFContainer.Add(new DFValueLabel(), "CheckDate"));
        }

        public override void AppToUI()
        {
            base.AppToUI();
            // Only the form's direct child controls are searched. The first PageTitle found gets
            // "公告:" followed by the subject; if there is none, the title is left unchanged.
            foreach (Control ctrl in this.Form.Controls)
            {
                if (ctrl is FendaVan.WebPluginFramework.Controls.PageTitle)
                {
                    (ctrl as FendaVan.WebPluginFramework.Controls.PageTitle).Title = string.Format("公告:{0}", Dmo.Subject);
                    break;
                }
            }
        }

		protected override void InitRights()
		{
			//不能对公告进行权限控制
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// The content travels as the value of a hidden field named hiddenContent, which the
			// script reads as document.all.hiddenContent.
			Page.ClientScript.RegisterHiddenField("hiddenContent", Dmo.Content);
			// The script opens the iframe document, writes the content into it and closes it.
			// After a one-millisecond timeout it sets the frame's height to the body's
			// scrollHeight, because the frame itself has scrolling turned off. The key "startup"
			// together with this page type identifies the script block.
			Page.ClientScript.RegisterStartupScript(this.GetType(), "startup", @"<script language='javascript'>
			iframeContent.document.open();
			iframeContent.document.write(document.all.hiddenContent.value);
      iframeContent.document.close();
function resize()
{
document.getElementById('iframeContent').style.height=iframeContent.document.body.scrollHeight;
}
window.setTimeout(""resize()"",1);
</script>");
		}
    }
}
