// Stand-in for the maker's query model (DQueryDom, DmoQuery, DQDeleteDom and their conditions):
// each query becomes one parameterised SQLite statement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.SqlDoms;

namespace Forks.EnterpriseServices.DomainObjects2
{
    public class JoinAlias
    {
        public JoinAlias(Type dmoType) { Type = dmoType; }
        internal Type Type { get; }
    }

    public class DmoQuery
    {
        public DmoQuery(Type dmoType) { Type = dmoType; }
        internal Type Type { get; }
        public DQWhere Where { get; } = new DQWhere();
        public DQOrderBy OrderBy { get; } = new DQOrderBy();
    }

    /// <summary>Turns property names into SQL columns, adding a LEFT JOIN for each reference it meets.</summary>
    internal class SqlBuilder
    {
        internal readonly List<object> Params;
        internal readonly JoinAlias Root;
        internal readonly StringBuilder Joins = new StringBuilder();
        readonly Dictionary<JoinAlias, string> mNames = new Dictionary<JoinAlias, string>();
        readonly Dictionary<string, string> mRefs = new Dictionary<string, string>();

        internal SqlBuilder(List<object> ps, JoinAlias root, string rootName = null)
        {
            Params = ps;
            Root = root;
            if (rootName != null)
                mNames[root] = rootName;
        }

        internal string Param(object v)
        {
            Params.Add(DmoMeta.ToDb(v));
            return "@p" + (Params.Count - 1);
        }

        internal string Name(JoinAlias a)
        {
            if (!mNames.TryGetValue(a, out var s))
                mNames[a] = s = "t" + mNames.Count;
            return s;
        }

        internal string Column(JoinAlias a, string prop)
        {
            a = a ?? Root;
            return Column(Name(a), DmoMeta.Of(a.Type), prop);
        }

        string Column(string t, DmoMeta m, string prop)
        {
            if (m.IsColumn(prop))
                return t + ".\"" + prop + "\"";
            if (!m.Joins.TryGetValue(prop, out var j))
                throw new ArgumentException(m.Type.Name + " has no stored property " + prop);
            var rm = DmoMeta.Of(j.RefType);
            string key = t + "|" + j.Local + "|" + rm.Table + "|" + j.Foreign;
            if (!mRefs.TryGetValue(key, out var r))
            {
                string local = Column(t, m, j.Local);
                mRefs[key] = r = "r" + mRefs.Count;
                Joins.Append(" LEFT JOIN \"" + rm.Table + "\" " + r + " ON " + r + ".\"" + j.Foreign + "\" = " + local);
            }
            return Column(r, rm, j.RefProp);
        }

        internal string Where(DQWhere where)
        {
            if (where.Conditions.Count == 0)
                return "";
            return " WHERE " + string.Join(" AND ", where.Conditions.Select(c => "(" + DQExpression.Sql(c, this) + ")"));
        }

        /// <summary>Renders a select; types receives the CLR type of each result column.</summary>
        internal static string Select(DQueryDom q, List<object> ps, List<Type> types)
        {
            var b = new SqlBuilder(ps, q.From.RootSource.Alias);
            var m = DmoMeta.Of(b.Root.Type);
            var cols = new List<string>();
            var names = new List<string>();
            var columns = q.Columns.Count > 0 ? q.Columns.ToList() : m.LoadNames.Select(DQSelectColumn.Field).ToList();
            foreach (var c in columns)
            {
                if (c.IsCount)
                {
                    cols.Add("COUNT(*)");
                    types.Add(typeof(long));
                    names.Add("Count");
                    continue;
                }
                cols.Add(b.Column(c.Alias, c.Property) + " AS \"" + c.Property + "\"");
                types.Add(DmoMeta.Of((c.Alias ?? b.Root).Type).PropType(c.Property));
                names.Add(c.Property);
            }
            var from = new StringBuilder();
            foreach (var j in q.From.Joins)
                from.Append(j.Item1 == JoinType.Inner ? " INNER JOIN \"" : " LEFT JOIN \"").Append(DmoMeta.Of(j.Item2.Alias.Type).Table)
                    .Append("\" ").Append(b.Name(j.Item2.Alias)).Append(" ON ").Append(DQExpression.Sql(j.Item3, b));
            string where = b.Where(q.Where);
            bool union = q.UnionNext.Select != null;
            var order = q.OrderBy.Expressions.Select(o => (union ? "\"" + o.Property + "\"" : b.Column(null, o.Property)) + (o.Descending ? " DESC" : "")).ToList();
            var sql = "SELECT " + (q.Distinct ? "DISTINCT " : "") + string.Join(", ", cols) + " FROM \"" + m.Table + "\" " + b.Name(b.Root) + from + b.Joins + where;
            if (union)
                sql += " UNION " + Select(q.UnionNext.Select, ps, new List<Type>());
            if (order.Count > 0)
                sql += " ORDER BY " + string.Join(", ", order);
            if (q.Range != null)
                sql += " LIMIT " + q.Range.Count;
            return sql;
        }
    }
}

namespace Forks.EnterpriseServices.DomainObjects2.DQuery
{
    public interface IDQExpression { }

    public class DQExpression : IDQExpression
    {
        readonly Func<SqlBuilder, string> mSql;
        internal DQExpression(Func<SqlBuilder, string> sql) { mSql = sql; }

        internal static string Sql(IDQExpression e, SqlBuilder b) { return ((DQExpression)e).mSql(b); }

        public static DQExpression Field(string property) { return new DQExpression(b => b.Column(null, property)); }

        public static DQExpression Field(JoinAlias alias, string property) { return new DQExpression(b => b.Column(alias, property)); }

        public static IDQExpression EQ(IDQExpression left, IDQExpression right)
        {
            return new DQExpression(b => Sql(left, b) + " = " + Sql(right, b));
        }
    }

    public static class DQCondition
    {
        static IDQExpression Compare(IDQExpression e, string op, object value)
        {
            return new DQExpression(b => value == null
                ? DQExpression.Sql(e, b) + (op == "=" ? " IS NULL" : " IS NOT NULL")
                : DQExpression.Sql(e, b) + " " + op + " " + b.Param(value));
        }

        public static IDQExpression EQ(string property, object value) { return Compare(DQExpression.Field(property), "=", value); }

        public static IDQExpression EQ(JoinAlias alias, string property, object value) { return Compare(DQExpression.Field(alias, property), "=", value); }

        public static IDQExpression EQ(JoinAlias alias1, string property1, JoinAlias alias2, string property2)
        {
            return DQExpression.EQ(DQExpression.Field(alias1, property1), DQExpression.Field(alias2, property2));
        }

        public static IDQExpression GreaterThanOrEqual(string property, object value) { return Compare(DQExpression.Field(property), ">=", value); }

        public static IDQExpression LessThanOrEqual(string property, object value) { return Compare(DQExpression.Field(property), "<=", value); }

        public static IDQExpression LessThan(string property, object value) { return Compare(DQExpression.Field(property), "<", value); }

        public static IDQExpression Like(string property, string pattern) { return Compare(DQExpression.Field(property), "LIKE", pattern); }

        public static IDQExpression Like(IDQExpression expression, string pattern) { return Compare(expression, "LIKE", pattern); }

        public static IDQExpression And(IEnumerable<IDQExpression> conditions) { return Join(" AND ", conditions.ToList()); }

        public static IDQExpression Or(params IDQExpression[] conditions) { return Join(" OR ", conditions); }

        static IDQExpression Join(string op, IList<IDQExpression> conditions)
        {
            return new DQExpression(b => conditions.Count == 0 ? "1 = 1" : string.Join(op, conditions.Select(c => "(" + DQExpression.Sql(c, b) + ")")));
        }
    }

    public class DQConditionCollection : List<IDQExpression>
    {
        public void Add(params IDQExpression[] conditions) { AddRange(conditions); }
    }

    public class DQWhere
    {
        public DQConditionCollection Conditions { get; } = new DQConditionCollection();
    }

    public class DQOrderByExpression
    {
        internal string Property;
        internal bool Descending;

        public static DQOrderByExpression Create(string property) { return Create(property, false); }

        public static DQOrderByExpression Create(string property, bool descending)
        {
            return new DQOrderByExpression { Property = property, Descending = descending };
        }
    }

    public class DQOrderByExpressionCollection : List<DQOrderByExpression> { }

    public class DQOrderBy
    {
        public DQOrderByExpressionCollection Expressions { get; } = new DQOrderByExpressionCollection();
    }

    public class DQSelectColumn
    {
        internal string Property;
        internal JoinAlias Alias;
        internal bool IsCount;

        public static DQSelectColumn Field(string property) { return new DQSelectColumn { Property = property }; }

        public static DQSelectColumn Count() { return new DQSelectColumn { IsCount = true }; }
    }

    public class DQSelectColumnCollection : List<DQSelectColumn> { }

    public class DQDmoSource
    {
        public DQDmoSource(JoinAlias alias) { Alias = alias; }
        internal JoinAlias Alias { get; }
    }

    public class DQRootSource
    {
        internal DQRootSource(JoinAlias alias) { Alias = alias; }
        public JoinAlias Alias { get; }
    }

    public class DQFrom
    {
        internal DQFrom(JoinAlias root) { RootSource = new DQRootSource(root); }
        public DQRootSource RootSource { get; }
        internal readonly List<Tuple<JoinType, DQDmoSource, IDQExpression>> Joins = new List<Tuple<JoinType, DQDmoSource, IDQExpression>>();

        public void AddJoin(JoinType joinType, DQDmoSource source, IDQExpression on)
        {
            Joins.Add(Tuple.Create(joinType, source, on));
        }
    }

    public class DQUnion
    {
        public DQueryDom Select { get; set; }
    }

    public class DQueryDom
    {
        public DQueryDom(JoinAlias rootAlias) { From = new DQFrom(rootAlias); }
        public DQSelectColumnCollection Columns { get; } = new DQSelectColumnCollection();
        public DQWhere Where { get; } = new DQWhere();
        public DQOrderBy OrderBy { get; } = new DQOrderBy();
        public DQFrom From { get; }
        public DQUnion UnionNext { get; } = new DQUnion();
        public SelectRange Range { get; set; }
        public bool Distinct { get; set; }
    }

    public class DQDeleteDom
    {
        public DQDeleteDom(Type dmoType) { Type = dmoType; }
        internal Type Type { get; }
        public DQWhere Where { get; } = new DQWhere();
    }

    public interface IDQDataReader : IDisposable
    {
        bool Read();
        object this[int index] { get; }
    }
}
