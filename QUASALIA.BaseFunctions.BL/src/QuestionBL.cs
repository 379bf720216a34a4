/*
 * Manages questions and their answers. New questions and answers are stamped with the current time
 * and user, and adding or deleting an answer also moves the question's ModifyDate forward.
 * Deleting a question also deletes its answers. Resolved state and keywords are changed through
 * their own methods, and three extra properties are added to the minimal property list.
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

namespace QUASALIA.BaseFunctions.BL
{
    [BusinessInterface(typeof(QuestionBL))]
    public interface IQuestionBL : IEntityBL<Question>
    {
        void InsertAnswer(Question question, Question_Answer answer);
        void DeleteAnswer(Question question, long answerID);
        void SetResolved(Question Dmo);
        void SetNotResolved(Question Dmo);
        void SetKeywords(Question dmo, String keywords);
    }

    public partial class QuestionBL : EntityBL<Question>, IQuestionBL
    {
        /// <summary>
        /// Extends the list the base supplies rather than replacing it, so the base properties stay
        /// included.
        /// </summary>
        protected override List<String> MinDmoProperties
        {
            get
            {
                List<string> r = base.MinDmoProperties;
                r.Add("Resolved");
                r.Add("CreateUser_ID");
                r.Add("Keywords");
                return r;
            }
        }

        protected override void doInsert(Question dmo)
        {
            // One timestamp is assigned to both fields, so a new question's create and modify
            // times are equal.
            dmo.CreateDate = dmo.ModifyDate = BLContext.Now;
            dmo.CreateUser_ID = BLContext.User.ID;
            base.doInsert(dmo);
        }

        //添加回答
        public void InsertAnswer(Question question, Question_Answer answer)
        {
            answer.CreateDate = BLContext.Now;
            answer.Question_ID = question.ID;
            answer.CreateUser_ID = BLContext.User.ID;
            Session.AddNew(answer);
            //修改更新时间
            question.ModifyDate = answer.CreateDate;
            Session.AddUpdate(question);
        }

        //删除回答
        public void DeleteAnswer(Question question, long answerID)
        {
            DQDeleteDom dq = new DQDeleteDom(typeof(Question_Answer));
            // Matching on both ID and Question_ID means an answer that belongs to another question
            // is not deleted; the question's ModifyDate is updated even when no row matched.
            dq.Where.Conditions.Add(
                DQCondition.EQ("ID", answerID),
                DQCondition.EQ("Question_ID", question.ID)
                );
            Session.ExecuteNonQuery(dq);
            //修改更新时间
            question.ModifyDate = BLContext.Now;
            Session.AddUpdate(question);
        }
        /// <summary>
        /// The question is deleted through the base first, and its answers are then removed by
        /// Question_ID.
        /// </summary>
        protected override void doDelete(Question dmo)
        {
            base.doDelete(dmo);
            //删除相关回答
            DQDeleteDom dq = new DQDeleteDom(typeof(Question_Answer));
            dq.Where.Conditions.Add(
                DQCondition.EQ("Question_ID", dmo.ID)
                );
            Session.ExecuteNonQuery(dq);
        }

        public void SetResolved(Question Dmo)
        {
            Dmo.Resolved = true;
            Session.AddUpdate(Dmo);
        }

        public void SetNotResolved(Question Dmo)
        {
            Dmo.Resolved = false;
            Session.AddUpdate(Dmo);
        }

        public void SetKeywords(Question dmo, String keywords)
        {
            // Semicolons become spaces and the ends are trimmed, so "net;wpf;" becomes "net wpf".
            // A null keywords argument throws here.
            keywords = keywords.Replace(";", " ").Trim();
            BLUtil.UpdateEntityProperty(dmo, "Keywords", keywords, Session);
        }
    }
}
