/*
 * Shows the question search page. It sets up grid columns whose rows link to QuestionEdit.aspx and
 * lays out query inputs in a label/input table. Inputs registered with mQueryContainer are left to
 * the base query. The keyword, answer and all-text inputs are not registered, so GetQueryDom reads
 * them and adds their conditions, joining answers when needed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Forks.Utils;
using FendaVan.Web.Pages;
using FendaVan.WebControls2;
using QUASALIA.BaseFunctions.BO;
using QUASALIA.BaseFunctions.BL;
using FendaVan.Web.Pages.Utils;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using QUASALIA.BaseFunctions;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.SqlDoms;

namespace Quasalia.Web.Pages.Question_
{
    class QuestionList : ListPage<Question, IQuestionBL>
    {
        protected override bool ShowLabel
        {
            get
            {
                return false;
            }
        }
        protected override void CreateDFBrowseGridColumns(DFBrowseGrid grid)
        {
            grid.DetailPage = "QuestionEdit.aspx";
            grid.Columns.Add(new DFBrowseGridColumn("Resolved"));
            grid.Columns.Add(new DFBrowseGridColumn("ID"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateUser_Name"));
            grid.Columns.Add(new DFBrowseGridColumn("Subject"));
            grid.Columns.Add(new DFBrowseGridColumn("CreateDate"));
            grid.Columns.Add(new DFBrowseGridColumn("ModifyDate"));
        }

        protected override void AddQueryControls(VLayoutPanel vPanel)
        {
            base.AddQueryControls(vPanel);
            TableLayoutPanel table = new TableLayoutPanel(2, 10);
            vPanel.Add(table);
            int rowIndex = 0;
            int labelSpan = 4;
            // Each row puts a label in column 0 and an input in column 1. C# evaluates the
            // arguments left to right, so the label spans rowIndex to rowIndex+1 and ++rowIndex
            // then gives the input the same span and moves to the next row: starting at 0 both
            // occupy rows 0–1 and rowIndex ends at 1.
            table.Add(0, 1, rowIndex, rowIndex + 1, 
                new DFLabel(mDFInfo.Fields["ID"], labelSpan));
            table.Add(1, 2, rowIndex, ++rowIndex,
                mQueryContainer.Add(QueryCreator.DFTextBox(mDFInfo.Fields["ID"]), "ID"));

            

            table.Add(0, 1, rowIndex, rowIndex + 1,
                new DFLabel(mDFInfo.Fields["Resolved"], labelSpan));
            table.Add(1, 2, rowIndex, ++rowIndex,
                mQueryContainer.Add(QueryCreator.DFBoolComboBox(mDFInfo.Fields["Resolved"], "是", "否"), "Resolved"));
            table.Add(0, 1, rowIndex, rowIndex + 1,
                new DFLabel(mDFInfo.Fields["IsLocked"], labelSpan));
            table.Add(1, 2, rowIndex, ++rowIndex,
                mQueryContainer.Add(QueryCreator.DFBoolComboBox(mDFInfo.Fields["IsLocked"], "是", "否"), "IsLocked"));
            table.Add(0, 1, rowIndex, rowIndex + 1,
                new DFLabel(mDFInfo.Fields["Subject"], labelSpan));
            table.Add(1, 2, rowIndex, ++rowIndex,
                mQueryContainer.Add(QueryCreator.DFTextBox(mDFInfo.Fields["Subject"]), "Subject"));
            // Not added to mQueryContainer, so its value is only applied by GetQueryDom.
            keywordsInput = new MemoInput();
            keywordsInput.Width = Unit.Pixel(130);
            keywordsInput.DataKind = "问答关键字";
            table.Add(0, 1, rowIndex, rowIndex + 1,
                new DFLabel(mDFInfo.Fields["Keywords"], labelSpan));
            table.Add(1, 2, rowIndex, ++rowIndex, keywordsInput);
            table.Add(0, 1, rowIndex, rowIndex + 1,
                new DFLabel(mDFInfo.Fields["Text"], labelSpan));
            table.Add(1, 2, rowIndex, ++rowIndex,
                mQueryContainer.Add(QueryCreator.DFTextBox(mDFInfo.Fields["Text"]), "Text"));
            // These two inputs are not bound to any field; GetQueryDom reads them directly.
            table.Add(0, 1, rowIndex, rowIndex + 1, new Label()).Text = @"回&nbsp;&nbsp;&nbsp;&nbsp;答:";
            answerInput = table.Add(1, 2, rowIndex, ++rowIndex, new DFTextBox());
            table.Add(0, 1, rowIndex, rowIndex + 1, new Label()).Text = @"所有文本:";
            allTextInput = table.Add(1, 2, rowIndex, ++rowIndex, new DFTextBox());
        }

        /// <summary>
        /// Assigned in AddQueryControls; GetQueryDom dereferences them, so it needs
        /// AddQueryControls to have run first.
        /// </summary>
        private DFTextBox answerInput;
        private DFTextBox allTextInput;
        private MemoInput keywordsInput;

        protected override DQueryDom GetQueryDom()
        {
            DQueryDom query = base.GetQueryDom();
            string answer = answerInput.Text.Trim();
            string allText = allTextInput.Text.Trim();
            string keywords = keywordsInput.Value.Trim();
            if (!String.IsNullOrEmpty(keywords))
            {
                // Spaces separate keywords and empty entries are dropped, so "a  b" yields
                // Keywords LIKE '%a%' AND Keywords LIKE '%b%': a question must contain every
                // keyword.
                string[] allKeywords = keywords.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                List<IDQExpression> conditions = new List<IDQExpression>();
                foreach (string keyword in allKeywords)
                {
                    conditions.Add(DQCondition.Like("Keywords", "%" + keyword + "%"));
                }
                query.Where.Conditions.Add(DQCondition.And(conditions));
            }
            
            // The alias is always created but is joined only when an answer or all-text filter
            // uses it.
            JoinAlias joinAlias = new JoinAlias(typeof(Question_Answer));
            if (!String.IsNullOrEmpty(answer) || !String.IsNullOrEmpty(allText))
            {
                // The join returns one row per matching answer; Distinct keeps a question with
                // three matching answers from appearing three times.
                query.Distinct = true;
                // The left join keeps questions without answers; the answer filter still needs a
                // matching answer.
                query.From.AddJoin(JoinType.LEFT, new DQDmoSource(joinAlias), DQExpression.EQ(DQExpression.Field("ID"), DQExpression.Field(joinAlias, "Question_ID")));
            }
            if (!String.IsNullOrEmpty(answer))
            {
                // Matches the text of the joined answer.
                query.Where.Conditions.Add(DQCondition.Like(DQExpression.Field(joinAlias, "Text"), "%" + answer + "%"));
            }
            if (!String.IsNullOrEmpty(allText))
            {
                string value = "%" + allText + "%";
                // All-text search matches if the subject, the question text or any joined answer's
                // text contains the value.
                query.Where.Conditions.Add(DQCondition.Or(DQCondition.Like(DQExpression.Field("Subject"), value), 
                    DQCondition.Like(DQExpression.Field("Text"),  value),
                    DQCondition.Like(DQExpression.Field(joinAlias, "Text"), value)
                ));
            }
            return query;
        }
    }
}
