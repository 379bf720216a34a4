/*
 * Builds the page that shows one question, with a list of its answers and a box for posting a new
 * answer. For users who hold the keyword role, it also adds a keyword editor when the page cannot
 * save. The question's own fields go through the base page's field container. What the user may do
 * depends on the loaded record's Resolved and IsLocked flags, the creator's ID and role checks.
 * Answers are read again from the store by DataBindAnswers on first load and after each insert or
 * delete. The button group supplies save, delete, resolve, reset, lock and unlock actions.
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
using FendaVan.Web.Pages.Actions;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WebPluginFramework;

namespace Quasalia.Web.Pages.Question_
{
    class QuestionEdit : BaseDmoEditPage<Question, IQuestionBL>
    {
        /// <summary>
        /// Created in BuildAnswers; DataBindAnswers needs BuildAnswers to have run first, or this
        /// is still null.
        /// </summary>
        private DataList dataList;

        protected override string Caption
        {
            get { return "问题No." + DmoID.ToString(); }
        }

        public override bool JudgeCanSave
        {
            get
            {
                // Only the creator may save, and only while the question is neither resolved nor
                // locked; a resolved question cannot be saved even by its creator.
                return !MinDmo.Resolved && MinDmo.CreateUser_ID==BLContext.User.ID && !MinDmo.IsLocked;
            }
        }

        private bool CheckRole(string role)
        {
            // Role names are the fixed prefix plus the suffix, so CheckRole("删除") checks
            // "BaseFunctions.问答.删除".
            return CurrentUser.IsInRole("BaseFunctions.问答." + role);
        }
     
        protected override void BuildBody(HtmlForm form)
        {
            VLayoutPanel vPanel = new VLayoutPanel();
            form.Controls.Add(vPanel);

            // The call order sets the vertical order on the page: keywords editor, question
            // fields, answer list, answer input.
            BuildKeywordsEdit(vPanel);
            BuildQuestion(vPanel);
            BuildAnswers(vPanel);
            BuildAnswerInput(vPanel);
        }

        private void BuildKeywordsEdit(VLayoutPanel vPanel)
        {
            // The editor appears only when CanSave is false. A keyword maintainer can then reset
            // keywords on a question they could not otherwise save.
            if (CanSave == false && User.IsInRole("BaseFunctions.问答.关键字维护"))
            {
                HLayoutPanel hPanel = new HLayoutPanel();
                vPanel.Add(hPanel, new VLayoutOption(HorizontalAlign.Left));

                ChoiceBox keywordsEdit = new ChoiceBox("Wpf_MemoInputs"); 
                keywordsEdit.CodeArgument = "问答关键字";
                keywordsEdit.Width = Unit.Pixel(300);
                // Both values start from the stored keywords; the click handler reads
                // DisplayValue, not Value.
                keywordsEdit.DisplayValue = MinDmo.Keywords;
                keywordsEdit.Value = MinDmo.Keywords;
                keywordsEdit.EnableMultiSelection = true;
                hPanel.Add(keywordsEdit);

                TSButton button1 = new TSButton("重新设置关键字");
                hPanel.Add(button1);
                button1.Click += (sender, e) =>
                {
                    mBL.SetKeywords(Dmo, keywordsEdit.DisplayValue);
                    // Redirecting to the same URL rebuilds the page from the stored record, so the
                    // new keywords appear along with the alert.
                    AspUtil.RedirectAndAlert(this, Request.RawUrl, "操作成功");
                };
            }
            
        }

        private void BuildQuestion(VLayoutPanel vPanel)
        {
            CustomLayoutPanel layoutPanel = new CustomLayoutPanel("", mDFInfo);
            layoutPanel.Add("CreateDate", new DFValueLabel());
            DFTextBox textBox = new DFTextBox();
            textBox.TextMode = TextBoxMode.MultiLine;
            textBox.Width = Unit.Pixel(640);
            textBox.Height = Unit.Pixel(480);
            layoutPanel.Add("Text", textBox);
            DFMemoInfo keywordsBox = new DFMemoInfo();
            keywordsBox.DataKind = "问答关键字";
            layoutPanel.Add("Keywords", keywordsBox);
            AutoLayoutConfig config = new AutoLayoutConfig();
            config.Expand = true;
            config.DefaultLabelWidth = 4;
            // Six columns: Subject, CreateUser_Name and CreateDate share rows at their default
            // span, while Keywords and Text set ColSpan to 6 to take a full row.
            config.Cols = 6;
            layoutPanel.Config = config;
            AutoLayoutFieldConfig fieldConfig = config.Add("Subject");
            fieldConfig.InputWidth = 300;
            config.Add("CreateUser_Name");
            config.Add("CreateDate");
            fieldConfig = config.Add("Keywords");
            fieldConfig.InputWidth = 300;
            fieldConfig.ColSpan = 6;
            fieldConfig = config.Add("Text");
            fieldConfig.ColSpan = 6;
            fieldConfig.InputLayoutOption.Wrap = true;
            vPanel.Add(layoutPanel.CreateLayout());
            // Hands the layout's field controls to dFContainer, the same container that
            // QuestionNew fills directly with dFContainer.Add.
            layoutPanel.AutoAddToDFContainer(dFContainer);
        }
       
        private void BuildAnswers(VLayoutPanel vPanel)
        {
            vPanel.Add(new LiteralControl("<h2>已有回答</h2>"), new VLayoutOption(HorizontalAlign.Left));
            dataList = new DataList();
            dataList.Style.Add("border", "1px solid #d6d6d6");
            dataList.ID = "DataList";
            dataList.Width = Unit.Percentage(100);
            dataList.HorizontalAlign = HorizontalAlign.Left;
            // CanDelete is read once here, so the template either shows the delete link in every
            // item or in none.
            dataList.ItemTemplate = new ItemTemplate() { EnableDelete = CanDelete };
            dataList.SeparatorTemplate = new SeparatorTemplate();
            dataList.DeleteCommand += delegate(Object source, DataListCommandEventArgs e)
                                                    {
                                                        // The link's CommandArgument holds the answer ID as
                                                        // text, set in the item's DataBinding handler; it is
                                                        // parsed back to a long here, and the list is then
                                                        // rebound so the removed answer disappears.
                                                        mBL.DeleteAnswer(Dmo, Convert.ToInt64(e.CommandArgument));
                                                        DataBindAnswers();
                                                    };
            vPanel.Add(dataList);
        }

        public override bool JudgeCanDelete
        {
            get
            {
                // Deleting needs an unlocked, unresolved question and the "删除" role; the creator
                // check used for saving does not apply.
                return !MinDmo.IsLocked && !MinDmo.Resolved && CheckRole("删除");
            }
        }

        private bool EnableAnswer
        {
            get
            {
                // Same as deleting but with the "回答" role; when false, BuildAnswerInput adds
                // nothing.
                return !MinDmo.IsLocked && !MinDmo.Resolved && CheckRole("回答");
            }
        }

        private void BuildAnswerInput(VLayoutPanel vPanel)
        {
            if (!EnableAnswer)
            {
                return;
            }
            vPanel.Add(new LiteralControl("<h2>回答问题</h2>"), new VLayoutOption(HorizontalAlign.Left));
            TextBox answerInput = vPanel.Add(new TextBox(), new VLayoutOption(HorizontalAlign.Left));
            answerInput.TextMode = TextBoxMode.MultiLine;
            answerInput.Width = Unit.Pixel(640);
            answerInput.Height = Unit.Pixel(480);
            TSButton button = vPanel.Add(new TSButton("提交回答"), new VLayoutOption(HorizontalAlign.Left));
            button.Click += (sender, e) =>
                                {
                                    // Only Text is set here; InsertAnswer receives the question as
                                    // well, which ties the answer to it.
                                    Question_Answer answer = new Question_Answer();
                                    answer.Text = answerInput.Text;
                                    mBL.InsertAnswer(Dmo, answer);
                                    // Clearing the box and rebinding shows the new answer at once
                                    // without a redirect.
                                    answerInput.Text = String.Empty;
                                    DataBindAnswers();
                                };
        }

        private bool EnableSetResolved
        {
            get
            {
                // The resolve and reset actions are mutually exclusive through Resolved, and both
                // are off while the question is locked.
                return !MinDmo.IsLocked && !MinDmo.Resolved;
            }
        }

        private bool EnableSetNotResolved
        {
            get
            {
                return !MinDmo.IsLocked && MinDmo.Resolved;
            }
        }

        private void SetResolved()
        {
            mBL.SetResolved(Dmo);
            AspUtil.ReloadAndAlert(this, "问题已解决");
        }

        private void SetNotResolved()
        {
            mBL.SetNotResolved(Dmo);
            AspUtil.ReloadAndAlert(this, "问题被重新置为未解决");
        }

        protected override ButtonGroup CreateButtonGroup()
        {
            ButtonGroup group = new ButtonGroup();
            group.Actions.Add(new SaveAction<Question>(mBL, this));
            group.Actions.Add(new DeleteAction<Question>(mBL, this));
            // The enabled checks are passed as lambdas, so they are evaluated when the action
            // needs them rather than once here.
            group.Actions.Add(new SimpleServerAction("解决", () => EnableSetResolved, SetResolved));
            group.Actions.Add(new SimpleServerAction("重置", () => EnableSetNotResolved, SetNotResolved));
            group.Actions.Add(new LockAction<Question>(mBL, this));
            group.Actions.Add(new UnLockAction<Question>(mBL, this));
            return group;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Binding only on the first request; on postback the DataList rebuilds its items from
            // view state, and the insert and delete handlers rebind after a change.
            if (!IsPostBack)
            {
                DataBindAnswers();
            }
        }

        private void DataBindAnswers()
        {
            DmoQuery query = new DmoQuery(typeof(Question_Answer));
            // Selects the answers whose Question_ID equals this page's DmoID, ordered by ID.
            query.Where.Conditions.Add(DQCondition.EQ("Question_ID", DmoID));
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID"));
            using(IDmoSession session = Forks.EnterpriseServices.DomainObjects2.Dmo.NewSession())
            {
                dataList.DataSource = session.ExecuteList(query);
            }
            // DataBind runs after the session is disposed, using the list that ExecuteList
            // returned.
            dataList.DataBind();
        }
        
        /// <summary>
        /// Builds each answer item: the answer text in a fixed-width scrolling div, then a
        /// right-floated block with creator, time and an optional delete link, all filled in by the
        /// DataBinding handler.
        /// </summary>
        class ItemTemplate: ITemplate
        {
            public bool EnableDelete { get; set; }

            public void InstantiateIn(Control container)
            {
                container.Controls.Add(new LiteralControl(@"<div style='width:1230px;overflow:auto'>"));
                Literal textLabel = new Literal();
                container.Controls.Add(textLabel);
                container.Controls.Add(new LiteralControl("</div>"));
                container.Controls.Add(new LiteralControl("<div><div style='float:right'>"));
                container.Controls.Add(new LiteralControl("回答人："));
                Label createUserLabel = new Label();
                createUserLabel.Width = Unit.Pixel(48);
                container.Controls.Add(createUserLabel);
                container.Controls.Add(new LiteralControl("回答时间："));
                Label createTimeLabel = new Label();
                container.Controls.Add(createTimeLabel);
                // The link is always created and configured, but it is added to the item only when
                // EnableDelete is true.
                ConfirmLinkButton deleteButton = new ConfirmLinkButton();
                deleteButton.PromptString = "确定要删除吗";
                if (EnableDelete)
                {
                    container.Controls.Add(deleteButton);
                }
                deleteButton.Text = "删除";
                // The "Delete" command name makes the DataList raise its DeleteCommand event,
                // which the page handles in BuildAnswers.
                deleteButton.CommandName = "Delete";
                container.Controls.Add(new LiteralControl("</div></div>"));
                container.DataBinding += (sender, e) =>
                {
                    // DataBindAnswers sets the list's DataSource to query results for
                    // Question_Answer, which is why this cast holds.
                    Question_Answer answer = (Question_Answer)((DataListItem)container).DataItem;
                    deleteButton.CommandArgument = answer.ID.ToString();
                    createUserLabel.Text = answer.CreateUser_Name;
                    createTimeLabel.Text = answer.CreateDate.ToString();
                    // The Literal writes its text as is and keeps it in view state, so the plain
                    // answer text is converted to HTML first.
                    textLabel.Text = AspUtil.FormatPlainTextAsHtml(answer.Text);
                };
            }
        }

        class SeparatorTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                container.Controls.Add(new LiteralControl("<div style='border:1px dashed #d6d6d6;'/>"));
            }
        }
    }
}
