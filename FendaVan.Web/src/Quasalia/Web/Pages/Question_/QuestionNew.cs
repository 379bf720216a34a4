/*
 * Shows the page for asking a new question, refusing users without the "提问" role by throwing while
 * the body is built. It lays out subject and keywords through dFContainer plus a plain description
 * box. On submit it copies the inputs into Dmo, inserts it and redirects to QuestionEdit.aspx with
 * the new ID.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Forks.Utils;
using FendaVan.Web.Pages;
using FendaVan.WebControls2;
using QUASALIA.BaseFunctions.BL;
using FendaVan.Web.Pages.WebControls;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions;
using FendaVan.Web.Pages.Utils;

namespace Quasalia.Web.Pages.Question_
{
    public class QuestionNew : BaseDmoEditPage<Question, IQuestionBL>
    {
        /// <summary>
        /// Not registered with dFContainer, so GetFromUI copies its text into Dmo.Text itself.
        /// </summary>
        private TextBox textBox;

        protected override void BuildBody(HtmlForm form)
        {
            if (CurrentUser.IsInRole("BaseFunctions.问答.提问") == false)
            {
                // The exception stops the body from being built, so no input or submit button is
                // created.
                throw new Exception("你没有权限");
            }
            TableLayoutPanel tablePanel = new TableLayoutPanel(2, 10);
            form.Controls.Add(tablePanel);
            int rowIndex = 0;
            tablePanel.Add(0, 1, rowIndex, rowIndex + 1, new LiteralControl("问题:"));
            tablePanel.Add(1, 2, rowIndex, ++rowIndex, 
                dFContainer.Add(InputCreator.DFTextBoxFromRemark, "Subject"));
            tablePanel.Add(0, 1, rowIndex, rowIndex + 1, new LiteralControl("关键字:"));
            DFMemoInfo memoInfo = tablePanel.Add(1, 2, rowIndex, ++rowIndex,
                dFContainer.Add(new DFMemoInfo(), "Keywords"));
            memoInfo.DataKind = "问答关键字";
            memoInfo.Width = Unit.Pixel(300);
            tablePanel.Add(0, 1, rowIndex, rowIndex + 1, new LiteralControl("描述:"), new TableLayoutOption(HorizontalAlign.Left, VerticalAlign.Top));
            textBox = tablePanel.Add(1, 2, rowIndex, ++rowIndex, new TextBox());
            textBox.TextMode = TextBoxMode.MultiLine;
            textBox.Width = Unit.Pixel(640);
            textBox.Height = Unit.Pixel(480);
            TSButton saveButton = new TSButton("提交");
            tablePanel.Add(1, 2, rowIndex, ++rowIndex, saveButton);
            saveButton.Click += delegate
            {
                GetFromUI();
                mBL.Insert(Dmo);
                // The new question's ID is read after Insert, so the redirect depends on Insert
                // having set Dmo.ID.
                AspUtil.RedirectAndAlert(this, "QuestionEdit.aspx?ID="+Dmo.ID.ToString(), "提问成功");
            };
        }

        public override void GetFromUI()
        {
            // The base call fills the container-bound fields first; Text is then taken from the
            // description box.
            base.GetFromUI();
            Dmo.Text = textBox.Text;
        }

        protected override string Caption
        {
            get { return "提出问题"; }
        }
        
        protected override ButtonGroup CreateButtonGroup()
        {
            // The group is left empty, so the submit button is the only way to save on this page.
            ButtonGroup group = new ButtonGroup();
            return group;
        }
    }
}
