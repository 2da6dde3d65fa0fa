// Working replacement of the platform framework (stubs/, see README): to-do lists. A to-do list applet
// fills a grid the host gives it and names its action commands; the host (the to-do list page, or a
// test) shows the grid, runs the commands with the grid's id, pages, sorts and zooms.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
    public interface IToDoList
    {
        Result InitializeToDoListGrid(Grid grid, IAccessUser user, StringDictionary parameters);
        Result UpdateToDoListGrid(string gridID, GridState state, IAccessUser user, StringDictionary parameters);
        Result PopulateToDoListActionCommands(MenuCommandCollection commands);
        Result ZoomToDoListGrid(string gridID);
        Result OnValidate();
    }

    /// <summary>An action of a to-do list: its caption and the applet method that takes the grid's id.</summary>
    public class MenuCommand
    {
        public MenuCommand(string caption, string method)
        {
            Caption = caption;
            Method = method;
        }

        public string Caption { get; private set; }
        public string Method { get; private set; }
    }

    public class MenuCommandCollection : List<MenuCommand>
    {
    }

    /// <summary>Drives a to-do list applet for its page.</summary>
    public class ToDoListHost
    {
        const string GridIDKey = "ToDoListGridID";
        readonly VisualApplet m_applet;
        readonly IToDoList m_list;

        public ToDoListHost(VisualApplet applet)
        {
            m_applet = applet;
            m_list = (IToDoList)applet;
        }

        public Grid Grid { get; private set; }
        public MenuCommandCollection Commands { get; private set; }
        public GridState State { get { return (GridState)m_applet.GetControlValue(Grid.ID); } }

        /// <summary>The first time, the applet fills the grid, sorted as the applet says; later, the grid shows the kept state.</summary>
        public Result Start()
        {
            Result result = Result.Success;
            Grid = new Grid();
            string gridID = m_applet.GetStateValue(GridIDKey) as string;
            if (gridID == null)
            {
                result += m_list.InitializeToDoListGrid(Grid, m_applet.CurrentUser, new StringDictionary());
                m_applet.SaveStateValue(GridIDKey, Grid.ID);
                Grid.Attach(m_applet);
            }
            else
            {
                Grid.ID = gridID;
                Grid.Attach(m_applet);
            }
            Commands = new MenuCommandCollection();
            return result + m_list.PopulateToDoListActionCommands(Commands);
        }

        /// <summary>Runs an action command on the grid, then has the applet refresh the grid.</summary>
        public Result Command(string method)
        {
            Result result = m_applet.RaiseEvent(method, Grid.ID);
            return result + m_applet.Show(m_list.UpdateToDoListGrid(Grid.ID, State, m_applet.CurrentUser, new StringDictionary()));
        }

        /// <summary>Opens the zoom of a cell: the row becomes the selected one; a zoom rule lets the applet open it.</summary>
        public Result Zoom(int row, string columnID)
        {
            GridState state = State;
            GridColumn column = state.Columns.FirstOrDefault(c => c.ID == columnID);
            if (column == null || !column.Zoomable || row < 0 || row >= state.Data.Count) return Result.Success;
            GridState.GridRow selected = new GridState.GridRow(row);
            foreach (GridColumn c in state.Columns) selected.Cells.Add(new GridState.GridCell(c, state.Data.Table.Columns.Contains(c.Field) ? state.Data[row][c.Field] : null));
            state.ClearSelections();
            state.SelectedRows.Add(selected);
            state.SelectedKey = state.KeyColumn != null ? selected.Cells[state.KeyColumn].Value : null;
            state.LastZoomColumn = column.ZoomColumn;
            if (column.ZoomAccessID > 0 && !m_applet.CurrentUser.HasAccess(column.ZoomAccessID))
            {
                return m_applet.Show(new Result(this, 1L, ResultSeverity.Notification, "You have no access to open this."));
            }
            if (!string.IsNullOrEmpty(column.ZoomRule)) return m_applet.RaiseEvent("ZoomToDoListGrid", Grid.ID);
            object value = selected.Cells[column.ZoomColumn].Value;
            long number;
            object argument = long.TryParse(Convert.ToString(value), out number) && number <= int.MaxValue ? (object)(int)number : Convert.ToString(value);
            return m_applet.Show(m_applet.CallChildApplet(column.Zoom, null, argument));
        }

        public Result GoToPage(int index)
        {
            DataTablePager pager = State.Data.Table as DataTablePager;
            return pager != null ? pager.GoToPage(index) : Result.Success;
        }

        /// <summary>Sorts by the column; the grid keeps the sort for every later refresh.</summary>
        public Result Sort(string columnID, bool ascending)
        {
            return m_applet.Show(State.Sort(columnID, ascending));
        }
    }
}
