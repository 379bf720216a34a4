// Stand-in for the maker's framework: the metadata attributes and small enums that the business
// objects and business logic are marked with.
using System;
using System.Data;
using Forks.EnterpriseServices.DataDictionary;
using Forks.EnterpriseServices.DomainObjects2;

namespace Forks.EnterpriseServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class LogicNameAttribute : Attribute
    {
        public LogicNameAttribute(string logicName) { LogicName = logicName; }
        public string LogicName { get; }
    }
}

namespace Forks.EnterpriseServices.DataDictionary
{
    public enum IndexType { None, Clustered }
}

namespace Forks.EnterpriseServices.DataForm
{
    public class DFClassAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class DFCPromptAttribute : Attribute
    {
        public DFCPromptAttribute(string prompt) { Prompt = prompt; }
        public string Prompt { get; }
        public string Property { get; set; }
    }

    public class DFNotEmptyAttribute : Attribute { }

    public class DFPromptAttribute : Attribute
    {
        public DFPromptAttribute(string prompt) { Prompt = prompt; }
        public string Prompt { get; }
    }
}

namespace Forks.EnterpriseServices.DomainObjects2
{
    public class BOClassAttribute : Attribute { }

    public class DbColumnAttribute : Attribute
    {
        public SqlDbType DbType { get; set; }
        public IndexType Index { get; set; }
        public int Length { get; set; }
        public object DefaultValue { get; set; }
        public bool AllowNull { get; set; } = true;
    }

    public class DmoTypeIDAttribute : Attribute
    {
        public DmoTypeIDAttribute(int typeID, int offset) { }
    }

    public enum KeyGenType { Identity, NoneKey }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class KeyFieldAttribute : Attribute
    {
        public KeyFieldAttribute(string field, KeyGenType keyGenType) { Field = field; KeyGenType = keyGenType; }
        public string Field { get; }
        public KeyGenType KeyGenType { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MapToTableAttribute : Attribute
    {
        public MapToTableAttribute(string tableName) { TableName = tableName; }
        public string TableName { get; }
    }

    public class NonDmoPropertyAttribute : Attribute { }

    public class JoinAttribute : Attribute
    {
        public JoinAttribute(string localProperty, string foreignProperty) { Local = localProperty; Foreign = foreignProperty; }
        public string Local { get; }
        public string Foreign { get; }
    }

    public class ReferenceToAttribute : Attribute
    {
        public ReferenceToAttribute(Type dmoType, string property) { DmoType = dmoType; Property = property; }
        public Type DmoType { get; }
        public string Property { get; }
    }

    public class OneToManyAttribute : Attribute
    {
        public OneToManyAttribute(Type detailType) { DetailType = detailType; }
        public Type DetailType { get; }
    }

    public enum SessionBehaviors { Default }
}

namespace Forks.EnterpriseServices.SqlDoms
{
    public enum JoinType { Inner, LEFT }

    public class SelectRange
    {
        internal int Count;
        public static SelectRange Top(int count) { return new SelectRange { Count = count }; }
    }
}

namespace Forks.EnterpriseServices.BusinessInterfaces
{
    public enum BCWrapClassType { New }

    [AttributeUsage(AttributeTargets.Interface)]
    public class BusinessInterfaceAttribute : Attribute
    {
        public BusinessInterfaceAttribute(Type implementationType) { ImplementationType = implementationType; }
        public Type ImplementationType { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LogAttribute : Attribute
    {
        public bool Disabled { get; set; }
    }
}

namespace FendaVan.WebPluginFramework.Install
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataPatchAttribute : Attribute { }

    public interface IDataPatch
    {
        void Execute(TransactionContext context);
    }

    public class TransactionContext
    {
        internal TransactionContext(IDmoSession session) { Session = session; }
        public IDmoSession Session { get; }
    }
}

namespace Forks.Utils
{
    /// <summary>Marks the namespace, which the pages import.</summary>
    internal static class NamespaceMarker { }
}
