// Working replacement of the platform framework (stubs/, see README): query objects that render to a SQL
// WHERE / ORDER BY with parameters.
using System;
using System.Collections.Generic;

namespace Welririx.Core.Data
{
    public enum ComparisonOperator
    {
        Equal,
        IsEqual = Equal,
        TypeIs = Equal,
        EqualTo = Equal,
        IsEqualTo = Equal,
        Like,
        LessThan,
        IsLTValue = LessThan,
        LessThanEqual,
        IsLTEqualToValue = LessThanEqual,
        LessThanEqualTo = LessThanEqual,
        GreaterThan,
        IsGTValue = GreaterThan,
        GreaterThanEqual,
        IsGTEqualToValue = GreaterThanEqual,
        /// <summary>IS NULL: the value is ignored.</summary>
        Is,
        IsNull = Is,
        IsCompMinVal = Is
    }

    public enum Concatinator
    {
        AND,
        OR,
        And = AND,
        Or = OR
    }

    /// <summary>Turns a common id (<c>LineItemSetup.Code</c>) into the SQL expression of the query that runs.</summary>
    public delegate string CommonIDResolver(string commonID);

    /// <summary>A part of a WHERE or ORDER BY.</summary>
    public abstract class DBOperative
    {
        /// <summary>How the part joins the parts before it.</summary>
        public Concatinator Join { get; protected set; }

        internal abstract string RenderWhere(CommonIDResolver resolve, List<object> values);
    }

    /// <summary>A condition on (or a sort by) the column that a common id names.</summary>
    public class IDOperativeByCommonID : DBOperative
    {
        public IDOperativeByCommonID(string subsystem, string commonID, ComparisonOperator comparison, object value)
        {
            CommonID = commonID;
            Comparison = comparison;
            Value = value;
        }

        public IDOperativeByCommonID(string subsystem, string commonID, OrderByDirection direction)
        {
            CommonID = commonID;
            OrderBy = direction;
        }

        public string CommonID { get; private set; }
        public ComparisonOperator Comparison { get; private set; }
        public object Value { get; private set; }
        /// <summary>Set for a sort; a sort renders no condition.</summary>
        public OrderByDirection? OrderBy { get; private set; }

        internal override string RenderWhere(CommonIDResolver resolve, List<object> values)
        {
            if (OrderBy.HasValue) return null;
            string column = resolve(CommonID);
            if (Comparison == ComparisonOperator.Is) return column + " IS NULL";
            object value = Value is Enum ? Convert.ToInt64(Value) : Value;
            string parameter = "@p" + values.Count;
            values.Add(value);
            switch (Comparison)
            {
                case ComparisonOperator.Like:
                    // A prefix match unless the value carries its own wildcards.
                    string text = Convert.ToString(value);
                    if (text.IndexOf('%') < 0) values[values.Count - 1] = text + "%";
                    return column + " LIKE " + parameter;
                case ComparisonOperator.LessThan: return column + " < " + parameter;
                case ComparisonOperator.LessThanEqual: return column + " <= " + parameter;
                case ComparisonOperator.GreaterThan: return column + " > " + parameter;
                case ComparisonOperator.GreaterThanEqual: return column + " >= " + parameter;
                default: return column + " = " + parameter;
            }
        }
    }

    /// <summary>
    /// SQL text of the caller's, put into the query as it is: in a WHERE after the parts before it (the
    /// text brings its own AND); in an ORDER BY with the direction (the text brings its own comma), where
    /// the query may name the column it stands for.
    /// </summary>
    public class IDOpFreeForm : DBOperative
    {
        public IDOpFreeForm(string sql)
        {
            Sql = sql;
        }

        public string Sql { get; private set; }
        /// <summary>Set for a sort.</summary>
        public OrderByDirection? OrderBy { get; set; }
        public bool IsCaseInsensitive { get; set; }

        internal override string RenderWhere(CommonIDResolver resolve, List<object> values)
        {
            return OrderBy.HasValue ? null : Sql;
        }
    }

    /// <summary>A bracketed group: its parts joined by the inner concatenator, the group joined by the outer one.</summary>
    public class IDOpNestCollection : DBOperative
    {
        readonly DBOperativeCollection m_inner;
        readonly Concatinator m_innerJoin;

        public IDOpNestCollection(DBOperativeCollection inner, Concatinator innerJoin, Concatinator outerJoin)
        {
            m_inner = inner;
            m_innerJoin = innerJoin;
            Join = outerJoin;
        }

        internal override string RenderWhere(CommonIDResolver resolve, List<object> values)
        {
            string inner = m_inner.Render(resolve, values, m_innerJoin);
            return inner.Length > 0 ? "(" + inner + ")" : null;
        }
    }

    /// <summary>The parts of a query's WHERE (and ORDER BY), joined by AND unless a part says otherwise.</summary>
    public class DBOperativeCollection
    {
        readonly List<DBOperative> m_items = new List<DBOperative>();

        public int Count { get { return m_items.Count; } }

        public void Add(DBOperative operative)
        {
            m_items.Add(operative);
        }

        internal string Render(CommonIDResolver resolve, List<object> values, Concatinator join)
        {
            string sql = "";
            foreach (DBOperative item in m_items)
            {
                string part = item.RenderWhere(resolve, values);
                if (part == null) continue;
                Concatinator itemJoin = item is IDOpNestCollection ? item.Join : join;
                if (item is IDOpFreeForm) sql += (sql.Length > 0 ? " " : "") + part;
                else sql += (sql.Length > 0 ? (itemJoin == Concatinator.OR ? " OR " : " AND ") : "") + part;
            }
            return sql;
        }

        /// <summary>The ORDER BY list (without the keyword) of the sorts; empty when there is none.</summary>
        public string RenderOrderBy(CommonIDResolver resolve)
        {
            string sql = "";
            foreach (DBOperative item in m_items)
            {
                IDOperativeByCommonID byID = item as IDOperativeByCommonID;
                IDOpFreeForm free = item as IDOpFreeForm;
                if (byID != null && byID.OrderBy.HasValue)
                    sql += (sql.Length > 0 ? ", " : "") + resolve(byID.CommonID) + (byID.OrderBy == OrderByDirection.Desc ? " DESC" : " ASC");
                else if (free != null && free.OrderBy.HasValue)
                    sql += (free.Sql.StartsWith(",") ? ", " : "") + resolve(free.Sql.TrimStart(',')) + (free.IsCaseInsensitive ? " COLLATE NOCASE" : "") + (free.OrderBy == OrderByDirection.Desc ? " DESC" : " ASC");
            }
            return sql;
        }

        /// <summary>The WHERE condition (without the keyword); empty when there is none. Values are appended as @pN.</summary>
        public string RenderWhere(CommonIDResolver resolve, List<object> values)
        {
            return Render(resolve, values, Concatinator.AND);
        }

    }
}

namespace Welririx.Core.Data.Provider.Dialect
{
    /// <summary>The SQL dialect of the database (SQLite).</summary>
    public class Dialect
    {
        static readonly Dialect s_current = new Dialect();

        public static Dialect Current { get { return s_current; } }

        /// <summary>A case-insensitive equality of an expression and an SQL value.</summary>
        public string RenderUpperExpression(string expression, string value)
        {
            return "UPPER(" + expression + ") = UPPER(" + value + ")";
        }
    }
}
