// Working replacement of the platform framework (stubs/, see README): a query's rows a page at a time.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Welririx.Core.Data.Paging
{
    public enum IDOperativeType
    {
        CommonID,
        FreeForm
    }

    /// <summary>A column to sort by: the grid's field, the common id it sorts as, and the direction.</summary>
    public class SortField
    {
        public SortField(string field, string sortProviderAs, OrderByDirection direction)
        {
            Field = field;
            SortProviderAs = sortProviderAs;
            Direction = direction;
        }

        public string Field { get; private set; }
        public string SortProviderAs { get; private set; }
        public OrderByDirection Direction { get; private set; }

        public DBOperative ConvertToOperative()
        {
            return new IDOperativeByCommonID("", SortProviderAs ?? Field, Direction);
        }

        public DBOperative ConvertToOperative(IDOperativeType type)
        {
            return type == IDOperativeType.FreeForm ? new IDOpFreeForm(SortProviderAs ?? Field) { OrderBy = Direction } : ConvertToOperative();
        }
    }

    public class PagerEventArgs : EventArgs
    {
        public PagerEventArgs(object pager)
        {
            Pager = pager;
        }

        public object Pager { get; private set; }
    }

    /// <summary>
    /// The rows of one page of a query. Going to another page (or sorting) re-runs the query for that page
    /// and raises AfterPage, so that the owner can fill its derived columns again.
    /// </summary>
    public class DataTablePager : DataTable
    {
        readonly Database m_database;
        readonly string m_sql;
        readonly object[] m_values;
        readonly CommonIDResolver m_sortColumn;
        string m_orderBy = "";
        bool m_autoPage = true;

        /// <param name="sql">The query, with its values as @p0, @p1, ...</param>
        /// <param name="sortColumn">Turns a sort's common id into a column of the query.</param>
        public DataTablePager(Database database, string sql, object[] values, CommonIDResolver sortColumn, int pageSize)
        {
            m_database = database;
            m_sql = sql;
            m_values = values;
            m_sortColumn = sortColumn;
            PageSize = pageSize;
        }

        public int PageSize { get; private set; }
        public int PageIndex { get; private set; }
        public int TotalCount { get; private set; }
        public int PageCount { get { return Math.Max(1, (TotalCount + PageSize - 1) / PageSize); } }

        public event EventHandler<PagerEventArgs> AfterPage;

        /// <summary>How a sort of the grid is applied; by default each field sorts by its common id.</summary>
        public Func<SortField[], Result> ApplySortFunction { get; set; }

        public void DisableAutoPage() { m_autoPage = false; }
        public void EnableAutoPage() { m_autoPage = true; }

        /// <summary>Sorts by the fields, each turned into an operative, and shows the first page.</summary>
        public Result ApplySort(SortField[] fields, Func<SortField, DBOperative> toOperative)
        {
            DBOperativeCollection order = new DBOperativeCollection();
            foreach (SortField field in fields) order.Add(toOperative(field));
            m_orderBy = order.RenderOrderBy(m_sortColumn);
            return GoToPage(0);
        }

        public Result Sort(SortField[] fields)
        {
            return ApplySortFunction != null ? ApplySortFunction(fields) : ApplySort(fields, f => f.ConvertToOperative());
        }

        /// <summary>Reads the rows of the page (counted from 0).</summary>
        public Result GoToPage(int index)
        {
            TotalCount = Convert.ToInt32(m_database.Scalar("SELECT COUNT(*) FROM (" + m_sql + ")", m_values));
            PageIndex = Math.Max(0, Math.Min(index, PageCount - 1));
            DataTable page = m_database.Query("SELECT * FROM (" + m_sql + ")" + (m_orderBy.Length > 0 ? " ORDER BY " + m_orderBy : "")
                + " LIMIT " + PageSize + " OFFSET " + PageIndex * PageSize, m_values);
            Rows.Clear();
            foreach (DataColumn column in page.Columns)
            {
                if (!Columns.Contains(column.ColumnName)) Columns.Add(column.ColumnName, typeof(object));
            }
            foreach (DataRow source in page.Rows)
            {
                DataRow row = NewRow();
                foreach (DataColumn column in page.Columns) row[column.ColumnName] = source[column];
                Rows.Add(row);
            }
            AcceptChanges();
            if (m_autoPage && AfterPage != null) AfterPage(this, new PagerEventArgs(this));
            return Result.Success;
        }
    }
}
