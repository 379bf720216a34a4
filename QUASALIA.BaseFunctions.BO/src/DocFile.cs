/*
 * Describes a stored file: its name, content type, size, raw bytes kept in an Image column, owning
 * folder and uploader. Each property reads and writes a private backing field. The uploader's name
 * is declared as a join from CreateUser_ID to the user's Name, and CreateTime starts at the moment
 * the object is constructed.
 */
using System;
using Forks.EnterpriseServices.DataForm;
using System.Data;
using Forks.EnterpriseServices.DataDictionary;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WebPluginFramework;
using FendaVan.WPFFrameworks;

namespace QUASALIA.BaseFunctions.BO
{
    /// <summary>
    /// 文档文件类，用于存储文档提交或附件列表中文档文件及其相关信息。
    /// </summary>
    [Serializable]
    [DFClass]
    [MapToTableAttribute("DocFile")]
    [LogicNameAttribute("文档文件")]
    public class DocFile:Entity
    {
        /// <summary>
        /// 文档文件大小
        /// </summary>
        private int mSize;
        [LogicName("大小")]
        public int Size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        /// <summary>
        /// 文档文件名称
        /// </summary>
        private string mFileName;
        [LogicName("文件名")]
        public string FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }

        /// <summary>
        /// ContentType
        /// </summary>
        private string mContentType;
        [LogicName("类型")]
        public string ContentType
        {
            get { return mContentType; }
            set { mContentType = value; }
        }

        /// <summary>
        /// 文件数据
        /// </summary>
        [LogicName("数据")]
        [DbColumn(DbType = System.Data.SqlDbType.Image)]
        public byte[] Data
        {
            get { return this.mData; }
            set { this.mData = value; }
        }
        /// <summary>
        /// Backing field for Data, declared after the property. The getter and setter pass the same
        /// array reference through, so changes made to the array are seen from both sides.
        /// </summary>
        private byte[] mData;

        [DFPrompt("文档目录")]
        [LogicName("文档目录ID")]
        [DbColumn(Index = IndexType.Clustered)]
        public long DocFolder_ID
        {
            get
            {
                return mDocFolder_ID;
            }
            set
            {
                mDocFolder_ID = value;
            }
        }

        [LogicName("上传人ID")]
        public long? CreateUser_ID
        {
            get { return mCreateUser_ID; }
            set { mCreateUser_ID = value; }
        }

        [LogicName("上传时间")]
        public DateTime? CreateTime
        {
            get { return mCreateTime; }
            set { mCreateTime =  value; }
        }

        /// <summary>
        /// Declared as a join from CreateUser_ID to the user's ID that reads the Name column; it is
        /// null when CreateUser_ID is null.
        /// </summary>
        [LogicName("上传人")]
        [Join("CreateUser_ID","ID")]
        [ReferenceTo(typeof(WpfUser),"Name")]
        public string CreateUser_Name
        {
            get
            {
                return mCreateUser_Name;
            }
            set
            {
                mCreateUser_Name = value;
            }
        }

        #region fields
        private long mDocFolder_ID;

        private long? mCreateUser_ID;

        /// <summary>
        /// Set from local DateTime.Now when the object is created, so a new file carries its
        /// creation moment unless CreateTime is assigned later.
        /// </summary>
        private DateTime? mCreateTime = DateTime.Now;

        private string mCreateUser_Name;
        #endregion
    }
}
