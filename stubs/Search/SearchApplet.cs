// Working replacement of the platform framework (stubs/, see README): search windows. A search applet
// searches the class of its first component: the boxes bound to that component give "starts with"
// conditions, added to those the applet passes; the rows found show in the grid bound to
// "SearchResults", and choosing one closes the window with the grid's state.
using System;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Search
{
    public abstract class SearchApplet : ChildVisualApplet
    {
        /// <summary>The CompList id of the rows found.</summary>
        public const string ResultsID = "SearchResults";

        DBOperativeCollection m_initialWhere;

        public Result InitView(bool modal, bool multiSelect, string pageUrl)
        {
            return InitView(modal, multiSelect, pageUrl, null);
        }

        /// <summary>Opens the search window; <paramref name="where"/> is kept for searches that ask for the initial conditions.</summary>
        public Result InitView(bool modal, bool multiSelect, string pageUrl, DBOperativeCollection where)
        {
            m_initialWhere = where;
            return OpenModalWindow(pageUrl, 600, 450, "Search");
        }

        /// <summary>Searches with what the search boxes hold.</summary>
        public Result PerformSearch()
        {
            return PerformSearch(new DBOperativeCollection(), false);
        }

        /// <summary>Searches with the conditions given, the search boxes' values and, when asked, the initial conditions.</summary>
        public Result PerformSearch(DBOperativeCollection where, bool withInitialConditions)
        {
            object example = CompList.GetByID(CompList.FirstID);
            if (!(example is BusinessComponent))
            {
                return new Result(this, 1L, ResultSeverity.Error, "Nothing to search");
            }
            ISearchableCollection results = CompList.GetByID(ResultsID) as ISearchableCollection;
            if (results == null)
            {
                results = (ISearchableCollection)Activator.CreateInstance(typeof(ComponentSearch<>).MakeGenericType(example.GetType()));
                ((IBusinessObject)results).Database = ServerApplication.Database;
                ((IBusinessObject)results).User = CurrentUser;
                CompList.Put(ResultsID, results);
            }
            DBOperativeCollection all = new DBOperativeCollection();
            all.Add(new IDOpNestCollection(where, Concatinator.AND, Concatinator.AND));
            if (withInitialConditions && m_initialWhere != null)
            {
                all.Add(new IDOpNestCollection(m_initialWhere, Concatinator.AND, Concatinator.AND));
            }
            foreach (ColumnMap map in BusinessComponent.MapOf(example.GetType()).Where(m => !m.Key && m.Property.PropertyType == typeof(string)))
            {
                string value = (string)map.Property.GetValue(example, null);
                if (!string.IsNullOrEmpty(value)) all.Add(new IDOperativeByCommonID("", map.Name, ComparisonOperator.Like, value));
            }
            Result result = results.Load(all);
            RefreshGrids();
            return result;
        }

        /// <summary>The grid that shows the rows found: the page's first grid.</summary>
        GridState ResultGrid { get { return Grids.FirstOrDefault(); } }

        /// <summary>Closes the window with the chosen row.</summary>
        public Result OnChooseClick()
        {
            GridState grid = ResultGrid;
            if (grid == null || grid.SelectedRows.Count == 0)
            {
                return new Result(this, 1L, ResultSeverity.Notification, "Choose a row first.");
            }
            return CloseModalView(true, grid);
        }

        /// <summary>Closes the window with nothing chosen.</summary>
        public Result OnCloseClick()
        {
            GridState grid = ResultGrid;
            if (grid != null) grid.SelectedRows.Clear();
            return CloseModalView(true, grid);
        }
    }

    /// <summary>
    /// The platform's search window for any component class, opened for a bound control: it lists the
    /// rows whose searched property starts with the text typed in its Find box.
    /// </summary>
    public class GenericSearchApplet : SearchApplet
    {
        const string Item = "SearchItem";
        string m_field;

        protected override string PageUrl { get { return PagePath + "/GenericSearch.ascx"; } }

        public Result InitView(string componentClass, string field, string value, string title)
        {
            m_field = field;
            Result result = CompList.Add(componentClass, Item);
            if (!result.IsSuccess) return result;
            SaveStateValue("Find", value);
            result += InitView(true, false, PageUrl);
            return result + SetViewTabTitle(title);
        }

        protected override Result InitialLoad()
        {
            SetControlValue("ebFind", GetStateValue("Find"));
            return base.InitialLoad() + PerformSearch();
        }

        public new Result PerformSearch()
        {
            DBOperativeCollection where = new DBOperativeCollection();
            string find = Converter.CastToString(GetControlValue("ebFind"));
            if (!string.IsNullOrEmpty(find)) where.Add(new IDOperativeByCommonID("", m_field, ComparisonOperator.Like, find));
            return PerformSearch(where, false);
        }
    }
}
