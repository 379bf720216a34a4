/*
 * Defines an attribute that carries a single field name, set only by the constructor and exposed
 * read-only through Field.
 */
using System;

namespace QUASALIA.BaseFunctions.BO
{
    /// <summary>
    /// 日志字段
    /// 日志作用于字段，具体需要记录哪些字段，通过该字段为目标字段定义
    /// </summary>
    public class LogFieldAttribute : Attribute
    {
        private string mField;

        public LogFieldAttribute(string field)
        {
            this.mField = field;
        }

        public string Field
        {
            get
            {
                return this.mField;
            }
        }
    }
}
