// Working replacement of the platform framework (stubs/, see README): collections of business components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>What grids and lists read from a bound collection.</summary>
    public interface IDataViewSource
    {
        DataView GetDataView();
    }

    /// <summary>A collection that loads what query objects select.</summary>
    public interface ISearchableCollection
    {
        Type ItemType { get; }
        Result Load(DBOperativeCollection where);
    }

    /// <summary>
    /// A loadable list of components of one type, sorted by a property set before Load.
    /// </summary>
    public abstract class BusinessCollection<T> : IEnumerable<T>, IDataViewSource, IBusinessObject, ISearchableCollection where T : BusinessComponent, new()
    {
        readonly List<T> m_items = new List<T>();
        string m_orderBy;

        public Database Database { get; set; }
        public WelririxUser User { get; set; }

        public int Count { get { return m_items.Count; } }
        public Type ItemType { get { return typeof(T); } }
        public T this[int index] { get { return m_items[index]; } }

        /// <summary>Sorts the next loads by the column of the named property.</summary>
        public Result SetOrderBy(string propertyName, OrderByDirection direction)
        {
            ColumnMap map = BusinessComponent.MapOf(typeof(T)).FirstOrDefault(m => m.Name == propertyName);
            if (map == null)
            {
                return new Result(this, BusinessComponent.ResultCodes.DatabaseError, ResultSeverity.Error, "Unknown property " + propertyName);
            }
            m_orderBy = map.Column + (direction == OrderByDirection.Desc ? " DESC" : " ASC");
            return Result.Success;
        }

        /// <summary>Loads every row of the table.</summary>
        public virtual Result Load()
        {
            return LoadWhere(null);
        }

        /// <summary>Loads the rows the query objects select; a common id names a property of the item (<c>LineItemSetup.Code</c>).</summary>
        public Result Load(DBOperativeCollection where)
        {
            List<object> values = new List<object>();
            string sql = where.RenderWhere(ColumnOf, values);
            return LoadWhere(sql.Length > 0 ? sql : null, values.ToArray());
        }

        /// <summary>Loads the rows the query objects select, sorted by the sort operatives of <paramref name="orderBy"/> (this and the next loads).</summary>
        public Result Load(DBOperativeCollection where, DBOperativeCollection orderBy)
        {
            string sql = orderBy.RenderOrderBy(ColumnOf);
            if (sql.Length > 0) m_orderBy = sql;
            return Load(where);
        }

        /// <summary>The column of the property named by the last part of a common id.</summary>
        protected virtual string ColumnOf(string commonID)
        {
            string property = commonID.Substring(commonID.LastIndexOf('.') + 1);
            ColumnMap map = BusinessComponent.MapOf(typeof(T)).FirstOrDefault(m => m.Name == property);
            if (map == null) throw new ArgumentException("No column for " + commonID);
            return map.Column;
        }

        protected Result LoadWhere(string whereSql, params object[] values)
        {
            m_items.Clear();
            string sql = "SELECT * FROM " + BusinessComponent.TableOf(typeof(T))
                + (whereSql != null ? " WHERE " + whereSql : "")
                + (m_orderBy != null ? " ORDER BY " + m_orderBy : "");
            try
            {
                foreach (DataRow row in Database.Query(sql, values).Rows)
                {
                    T item = new T { Database = Database, User = User };
                    item.Fill(row);
                    m_items.Add(item);
                }
            }
            catch (SqliteException e)
            {
                return new Result(this, BusinessComponent.ResultCodes.DatabaseError, ResultSeverity.Error, e.Message);
            }
            return m_items.Count == 0 ? Result.NoDataFound(this, "No " + typeof(T).Name + " found") : Result.Success;
        }

        /// <summary>Adds an item that is not loaded from the table.</summary>
        protected void AddItem(T item)
        {
            m_items.Add(item);
        }

        /// <summary>The items as a table whose columns are the mapped property names.</summary>
        public DataView GetDataView()
        {
            List<ColumnMap> map = BusinessComponent.MapOf(typeof(T));
            DataTable table = new DataTable(typeof(T).Name);
            foreach (ColumnMap m in map)
            {
                Type t = Nullable.GetUnderlyingType(m.Property.PropertyType) ?? m.Property.PropertyType;
                table.Columns.Add(m.Name, t.IsEnum ? typeof(int) : t);
            }
            foreach (T item in m_items)
            {
                table.Rows.Add(map.Select(m => m.Property.GetValue(item, null) ?? (object)DBNull.Value).ToArray());
            }
            return table.DefaultView;
        }

        public IEnumerator<T> GetEnumerator() { return m_items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_items.GetEnumerator(); }
    }

    /// <summary>A collection of any component class, for searches.</summary>
    public class ComponentSearch<T> : BusinessCollection<T> where T : BusinessComponent, new()
    {
    }
}
