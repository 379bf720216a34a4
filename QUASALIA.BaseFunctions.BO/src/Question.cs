/*
 * Models questions and their answers as two entities. Question holds a required subject of up to
 * 200 characters, a description of up to 4000, the asker, a resolved flag and keywords.
 * Question_Answer points to a question through Question_ID and has its own text and author. Both
 * read the author's name by joining CreateUser_ID to the user's Name.
 */
using System;

using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WebPluginFramework;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices.DataForm;
using System.Data;

namespace QUASALIA.BaseFunctions.BO
{
    [BOClass]
    [Serializable]
    [DFClass]
    [LogicName("问题")]
    [DFCPrompt("问题号", Property="ID")]
    [DmoTypeID(3264, 1)]
    public class Question : Entity
    {
        [DbColumn(DbType = SqlDbType.NVarChar, Length = 200)]
        [LogicName("标题")]
        [DFNotEmpty]
        public string Subject { get; set; }

        [LogicName("问题描述")]
        [DbColumn(DbType = SqlDbType.NVarChar, Length = 4000)]
        public string Text { get; set; }

        [LogicName("发问人")]
        public long CreateUser_ID { get; set; }

        [Join("CreateUser_ID", "ID")]
        [LogicName("发问人")]
        [ReferenceTo(typeof(WpfUser), "Name")]
        public string CreateUser_Name { get; set; }

        [LogicName("已解决")]
        public bool Resolved { get; set; }

        [LogicName("关键字")]
        public string Keywords { get; set; }
    }

    [LogicName("问题回答")]
    public class Question_Answer : Entity
    {
        /// <summary>
        /// Holds the owning question's ID as a plain value. No join or collection ties it to
        /// Question in this class.
        /// </summary>
        public long Question_ID { get; set; }

        [DbColumn(DbType = SqlDbType.NVarChar, Length = 4000)]
        public string Text { get; set; }

        public long CreateUser_ID { get; set; }

        [Join("CreateUser_ID", "ID")]
        [LogicName("回答人")]
        [ReferenceTo(typeof(WpfUser), "Name")]
        public string CreateUser_Name { get; set; }
    }
}
