// Working replacement of the platform framework (stubs/, see README): grid columns and the grid's state
// as the applet reads it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.UI.Web.Controls
{
    /// <summary>The kind of data a grid column holds.</summary>
    public enum DataType
    {
        Text, String, Integer, Numeric, Decimal, Money, Date, DateTime, Boolean, Key, Data
    }

    public enum GridColumnSortMethod
    {
        /// <summary>The query sorts (by SortProviderAs).</summary>
        Server,
        ServerSideSorting = Server,
        /// <summary>The rows shown are sorted.</summary>
        Client,
        None
    }

    /// <summary>A column of a grid: its id, the data column it shows and how.</summary>
    public class GridColumn
    {
        /// <summary>How a column's values are formatted (the same names as EditBox.TextFormats).</summary>
        public enum TextFormats
        {
            None, Integer, Number, Decimal, Currency, Date, DateTimeCustom, Timestamp
        }

        public GridColumn()
        {
        }

        public GridColumn(string id, string header)
        {
            ID = id;
            DataField = id;
            Header = header;
        }

        public string ID { get; set; }
        /// <summary>Sets the id where markup cannot carry it (an id with dots, such as LineItemSetup.Code).</summary>
        public string ColumnName { get { return ID; } set { ID = value; } }
        /// <summary>The column of the data view shown; the id when not set.</summary>
        public string DataField { get; set; }
        public string Header { get; set; }
        public bool Editable { get; set; }
        public bool Hidden { get; set; }
        public bool HideAlways { get { return Hidden; } set { Hidden = value; } }
        public string ToolTip { get; set; }
        public System.Web.UI.WebControls.Unit Width { get; set; }
        public DataType DataType { get; set; }
        /// <summary>A value of EditBox.TextFormats or GridColumn.TextFormats.</summary>
        public Enum Format { get; set; }
        public int DecimalPlaces { get; set; }
        public bool UseHTMLEditor { get; set; }
        public bool ShowAsHTML { get; set; }
        /// <summary>The common id the query sorts this column by.</summary>
        public string SortProviderAs { get; set; }
        public GridColumnSortMethod SortMethod { get; set; }
        /// <summary>The applet a click on the cell opens, with the value of the ZoomColumn cell.</summary>
        public string Zoom { get; set; }
        public string ZoomColumn { get; set; }
        /// <summary>The access right the user needs for the zoom; 0 for none.</summary>
        public int ZoomAccessID { get; set; }
        /// <summary>When set, the applet's ZoomToDoListGrid opens the zoom instead.</summary>
        public string ZoomRule { get; set; }

        public bool Visible { get { return !Hidden; } set { Hidden = !value; } }
        /// <summary>The applet handler of the lookup button in the column's cells (the cell is the event's source).</summary>
        public string LookupEvent { get; set; }

        public string Field { get { return string.IsNullOrEmpty(DataField) ? ID : DataField; } }

        public bool Zoomable { get { return !string.IsNullOrEmpty(Zoom) || !string.IsNullOrEmpty(ZoomRule); } }

        /// <summary>How a value of this column shows.</summary>
        public string Display(object value)
        {
            if (value == null || value is DBNull) return "";
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            switch (Format != null ? Format.ToString() : "")
            {
                case "Currency": return Converter.ConvertToDecimal(value).ToString("C", culture);
                case "Decimal": return Converter.ConvertToDecimal(value).ToString("N" + DecimalPlaces, culture);
                case "Date":
                case "DateTimeCustom":
                case "Timestamp":
                    DateTime date = value is DateTime ? (DateTime)value : DateTime.MinValue;
                    if (!(value is DateTime) && !DateTime.TryParse(Convert.ToString(value), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date)) return Convert.ToString(value);
                    return Format.ToString() == "Date" ? date.ToString("d", culture) : date.ToString("g", culture);
                default: return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>The columns of a grid, also found by id.</summary>
    public class GridColumnCollection : List<GridColumn>
    {
        public GridColumnCollection(IEnumerable<GridColumn> columns) : base(columns)
        {
        }

        public GridColumn this[string columnID]
        {
            get { return this.FirstOrDefault(c => c.ID == columnID); }
        }
    }

    /// <summary>
    /// The state of one grid: its rows (a view of the bound data), and what the user posted: added and
    /// updated rows, the keys of rows marked for deletion and the selected rows.
    /// </summary>
    public class GridState
    {
        readonly Func<DataView> m_source;

        public GridState(string id, string keyColumn, IEnumerable<GridColumn> columns, Func<DataView> source)
        {
            ID = id;
            KeyColumn = keyColumn;
            Columns = new GridColumnCollection(columns);
            m_source = source;
            AddedRows = new List<GridRow>();
            UpdatedRows = new List<GridRow>();
            DeletedKeys = new List<int>();
            SelectedRows = new List<GridRow>();
            EditorRow = -1;
        }

        DataTable m_added;

        public string ID { get; private set; }
        /// <summary>The id of the column that holds each row's key.</summary>
        public string KeyColumn { get; private set; }
        public string PrimaryColumn { get { return KeyColumn; } }
        public GridColumnCollection Columns { get; private set; }
        /// <summary>The rows shown, as last read from the bound data (or the data added).</summary>
        public DataView Data { get; private set; }
        /// <summary>Rows can be chosen: Single or Multiple; null for none.</summary>
        public string Selection { get; set; }
        /// <summary>The key of the row last chosen (a zoomed or selected row).</summary>
        public object SelectedKey { get; set; }
        /// <summary>The column that held the key of the last zoom.</summary>
        public string LastZoomColumn { get; set; }
        /// <summary>The position in the shown data of the row whose cell editor raised the event (its lookup button); -1 for none.</summary>
        public int EditorRow { get; set; }
        /// <summary>The key of that row, or null.</summary>
        public object EditorKey { get { DataRow row = RowOf(EditorRecord); return row != null && Key != null ? row[Key.Field] : null; } }

        /// <summary>Shows the table's rows; the flags are the caller's display options.</summary>
        public Result AddData(DataTable data, bool append, bool keepSort, bool editable)
        {
            return AddData(data);
        }

        /// <summary>Shows no rows.</summary>
        public Result ClearData()
        {
            m_added = Data != null ? Data.Table.Clone() : new DataTable();
            Data = m_added.DefaultView;
            return ClearSelections();
        }

        /// <summary>Keeps the values now in the rows as the stored ones; the posted edits are done with.</summary>
        public Result AcceptEdits()
        {
            if (Data != null) Data.Table.AcceptChanges();
            UpdatedRows.Clear();
            AddedRows.Clear();
            return Result.Success;
        }

        DataRow RowOf(string rowKey)
        {
            if (rowKey == EditorRecord) return Data != null && EditorRow >= 0 && EditorRow < Data.Count ? Data[EditorRow].Row : null;
            return Data == null || KeyColumn == null ? null : Data.Table.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r[Key.Field]) == Convert.ToString(rowKey));
        }

        /// <summary>The row key that names the row of the cell editor.</summary>
        public const string EditorRecord = "_EDITOR_RECORD_";

        /// <summary>Sets a cell of the row with the key (or of the editor's row, "_EDITOR_RECORD_").</summary>
        public Result SetCellValue(string rowKey, GridColumn column, object value)
        {
            DataRow row = RowOf(rowKey);
            if (row != null && column != null) row[column.Field] = value ?? DBNull.Value;
            return Result.Success;
        }

        public Result SetCellData(string rowKey, string columnID, object value)
        {
            return SetCellValue(rowKey, Columns[columnID], value);
        }

        /// <summary>Shows the rows of the table (a query's page) instead of the bound component's, in the grid's sort.</summary>
        public Result AddData(DataTable data)
        {
            m_added = data;
            Data = data.DefaultView;
            return SortColumn != null ? Sort(SortColumn, SortAscending) : Result.Success;
        }

        /// <summary>The column the rows are sorted by, kept for every data added; null for the data's own order.</summary>
        public string SortColumn { get; set; }
        public bool SortAscending { get; set; }

        /// <summary>Sorts by the column and keeps the sort: the query for a server-sorted column, the rows shown for a client-sorted one.</summary>
        public Result Sort(string columnID, bool ascending)
        {
            GridColumn column = Columns[columnID];
            if (column == null || column.SortMethod == GridColumnSortMethod.None || Data == null) return Result.Success;
            SortColumn = columnID;
            SortAscending = ascending;
            DataTablePager pager = Data.Table as DataTablePager;
            if (column.SortMethod == GridColumnSortMethod.Client || pager == null)
            {
                Data.Sort = column.Field + (ascending ? " ASC" : " DESC");
                return Result.Success;
            }
            return pager.Sort(new[] { new SortField(column.ID, column.SortProviderAs, ascending ? OrderByDirection.Asc : OrderByDirection.Desc) });
        }

        public Result ClearSelections()
        {
            SelectedRows.Clear();
            SelectedKey = null;
            return Result.Success;
        }

        public List<GridRow> AddedRows { get; private set; }
        public List<GridRow> UpdatedRows { get; private set; }
        public List<int> DeletedKeys { get; private set; }
        public List<GridRow> SelectedRows { get; private set; }

        /// <summary>Reads the bound data again; with <paramref name="clear"/> the posted edits are dropped too. A grid without declared columns shows every data column.</summary>
        public Result Refresh(bool clear)
        {
            Data = m_added != null ? m_added.DefaultView : m_source();
            if (Columns.Count == 0 && Data != null)
            {
                foreach (DataColumn column in Data.Table.Columns) Columns.Add(new GridColumn(column.ColumnName, column.ColumnName));
            }
            if (clear)
            {
                AddedRows.Clear();
                UpdatedRows.Clear();
                DeletedKeys.Clear();
                SelectedRows.Clear();
            }
            return Result.Success;
        }

        GridColumn Key { get { return Columns.FirstOrDefault(c => c.ID == KeyColumn); } }

        object Stored(int row, GridColumn column)
        {
            return Data != null && row < Data.Count && Data.Table.Columns.Contains(column.Field) ? Data[row][column.Field] : null;
        }

        /// <summary>The name of a posted field of this grid.</summary>
        public string FieldName(string part, int row, GridColumn column)
        {
            return ID + "$" + part + "$" + row + (column != null ? "$" + column.ID : "");
        }

        /// <summary>
        /// Reads a posted form: each shown row's editable cells (<c>id$r$row$column</c>), the new rows
        /// (<c>id$n$row$column</c>), the rows marked for deletion (<c>id$d$row</c>) and the selected rows
        /// (<c>id$sel</c>: their numbers). A shown row whose posted values differ from the stored ones is an updated row.
        /// </summary>
        public void ReadPost(NameValueCollection form)
        {
            AddedRows.Clear();
            UpdatedRows.Clear();
            DeletedKeys.Clear();
            SelectedRows.Clear();
            SelectedKey = null;
            EditorRow = -1;
            HashSet<string> selected = new HashSet<string>((form[ID + "$sel"] ?? "").Split(','));
            for (int r = 0; Data != null && r < Data.Count; r++)
            {
                GridRow row = new GridRow(r);
                bool changed = false;
                foreach (GridColumn column in Columns)
                {
                    string posted = column.Editable && column.ID != KeyColumn ? form[FieldName("r", r, column)] : null;
                    object stored = Stored(r, column);
                    if (posted != null && posted != Convert.ToString(stored, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        changed = true;
                        row.Cells.Add(new GridCell(column, posted));
                    }
                    else
                    {
                        row.Cells.Add(new GridCell(column, stored));
                    }
                }
                if (changed) UpdatedRows.Add(row);
                if (selected.Contains(r.ToString()))
                {
                    SelectedRows.Add(row);
                    if (Key != null) SelectedKey = Stored(r, Key);
                }
                if (form[FieldName("d", r, null)] != null && Key != null) DeletedKeys.Add(Converter.CastToInt(Stored(r, Key)));
            }
            for (int n = 0; ; n++)
            {
                List<GridColumn> editable = Columns.Where(c => c.Editable && c.ID != KeyColumn).ToList();
                if (editable.All(c => form[FieldName("n", n, c)] == null)) break;
                if (editable.All(c => (form[FieldName("n", n, c)] ?? "").Trim().Length == 0)) continue;
                GridRow row = new GridRow(-1);
                foreach (GridColumn column in editable)
                {
                    row.Cells.Add(new GridCell(column, form[FieldName("n", n, column)] ?? ""));
                }
                AddedRows.Add(row);
            }
        }

        /// <summary>A row: its cells in column order.</summary>
        public class GridRow
        {
            public GridRow(int index)
            {
                Index = index;
                Cells = new GridCellCollection();
            }

            /// <summary>The row's position in the shown data; -1 for an added row.</summary>
            public int Index { get; private set; }
            public GridCellCollection Cells { get; private set; }
        }

        /// <summary>The cells of a row, also found by column: its id, or its data column (the internal column id).</summary>
        public class GridCellCollection : List<GridCell>
        {
            public GridCell this[string columnID]
            {
                get { return this.FirstOrDefault(c => c.Column.ID == columnID) ?? GetByInternalColumnID(columnID); }
            }

            public GridCell GetByInternalColumnID(string field)
            {
                return this.FirstOrDefault(c => c.Column.Field == field) ?? this.FirstOrDefault(c => c.Column.ID == field);
            }
        }

        public class GridCell
        {
            public GridCell(GridColumn column, object value)
            {
                Column = column;
                Value = value;
            }

            public GridColumn Column { get; private set; }
            public object Value { get; set; }
        }
    }
}
