// Stand-in for the maker's object/relational mapping: how a business-object class maps to a
// SQLite table (stored columns, joined reference columns and one-to-many children).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Forks.EnterpriseServices.DomainObjects2
{
    internal class DmoJoin
    {
        public string Local, Foreign, RefProp;
        public Type RefType;
    }

    internal class DmoDetail
    {
        public PropertyInfo Prop;
        public Type Type;
        public string Local, Foreign;
    }

    internal class DmoMeta
    {
        static readonly ConcurrentDictionary<Type, DmoMeta> cache = new ConcurrentDictionary<Type, DmoMeta>();
        public static DmoMeta Of(Type t) { return cache.GetOrAdd(t, x => new DmoMeta(x)); }

        public readonly Type Type;
        public readonly string Table;
        public readonly PropertyInfo Key;
        public readonly bool AutoKey;
        public readonly Dictionary<string, PropertyInfo> Props = new Dictionary<string, PropertyInfo>();
        public readonly List<PropertyInfo> Columns = new List<PropertyInfo>();
        public readonly Dictionary<string, DmoJoin> Joins = new Dictionary<string, DmoJoin>();
        public readonly List<DmoDetail> Details = new List<DmoDetail>();

        DmoMeta(Type t)
        {
            Type = t;
            var map = (MapToTableAttribute)Attribute.GetCustomAttribute(t, typeof(MapToTableAttribute));
            Table = map != null ? map.TableName : t.Name;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (Props.ContainsKey(p.Name) || p.GetIndexParameters().Length > 0)
                    continue;
                Props[p.Name] = p;
                if (!p.CanWrite || p.IsDefined(typeof(NonDmoPropertyAttribute), true))
                    continue;
                var join = (JoinAttribute)Attribute.GetCustomAttribute(p, typeof(JoinAttribute));
                var many = (OneToManyAttribute)Attribute.GetCustomAttribute(p, typeof(OneToManyAttribute));
                var reference = (ReferenceToAttribute)Attribute.GetCustomAttribute(p, typeof(ReferenceToAttribute));
                if (many != null)
                    Details.Add(new DmoDetail { Prop = p, Type = many.DetailType, Local = join.Local, Foreign = join.Foreign });
                else if (join != null && reference != null)
                    Joins[p.Name] = new DmoJoin { Local = join.Local, Foreign = join.Foreign, RefType = reference.DmoType, RefProp = reference.Property };
                else if (IsSimple(p.PropertyType))
                    Columns.Add(p);
            }
            var kf = (KeyFieldAttribute)Attribute.GetCustomAttribute(t, typeof(KeyFieldAttribute), true);
            Key = Columns.FirstOrDefault(c => c.Name == (kf != null ? kf.Field : "ID"));
            AutoKey = kf == null && Key != null;
        }

        static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime) || t == typeof(decimal) || t == typeof(byte[]);
        }

        public bool IsColumn(string name) { return Columns.Any(c => c.Name == name); }

        /// <summary>Stored and joined properties: what a load reads.</summary>
        public IEnumerable<string> LoadNames { get { return Columns.Select(c => c.Name).Concat(Joins.Keys); } }

        public Type PropType(string name)
        {
            if (Props.TryGetValue(name, out var p))
                return p.PropertyType;
            throw new ArgumentException(Type.Name + " has no property " + name);
        }

        public static string SqlType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(string)) return "TEXT";
            if (t == typeof(byte[])) return "BLOB";
            if (t == typeof(DateTime)) return "DATETIME";
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return "REAL";
            return "INTEGER";
        }

        public static object ToDb(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is Enum) return Convert.ToInt64(v);
            if (v is bool b) return b ? 1L : 0L;
            if (v is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return v;
        }

        public static object FromDb(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || v is DBNull)
                return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
            if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt64(v));
            if (u == typeof(DateTime)) return v is DateTime ? v : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
            if (u == typeof(object) || u.IsInstanceOfType(v)) return v;
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }

        public object New()
        {
            return Activator.CreateInstance(Type, true);
        }
    }

    internal interface IDmoCollection : IEnumerable
    {
        void AddObject(object dmo);
    }

    [Serializable]
    public class DmoCollection<T> : IDmoCollection, IEnumerable<T>
    {
        readonly List<T> mItems = new List<T>();

        public virtual int Add(T dmo)
        {
            mItems.Add(dmo);
            return mItems.Count - 1;
        }

        public bool Remove(T dmo) { return mItems.Remove(dmo); }

        public int Count { get { return mItems.Count; } }

        public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return mItems.GetEnumerator(); }

        void IDmoCollection.AddObject(object dmo) { Add((T)dmo); }
    }
}
