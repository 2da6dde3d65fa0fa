// Working replacement of the platform framework (stubs/, see README): read-only viewers of one record.
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
    /// <summary>
    /// A viewer of one record: the component kept under the CompList id in state "InfoViewerComponentName",
    /// loaded by its key and shown on the viewer's page of bound boxes.
    /// </summary>
    public abstract class InfoViewerApplet : ChildVisualApplet
    {
        protected const string STATE_ComponentName = "InfoViewerComponentName";
        const string STATE_InitVal = "InfoViewerInitVal";
        const string STATE_GridName = "InfoViewerGridName";
        const string STATE_ZoomColumn = "LastZoomColumn";

        /// <summary>Whether the viewer's window is to be shown again after stepping.</summary>
        public bool PerformToWindow { get; set; }

        /// <summary>Clears what the user typed; the viewer decides what.</summary>
        public virtual Result DefaultClearRule()
        {
            return Result.Success;
        }

        /// <summary>Shows the record with that key (the component named in "InfoViewerComponentName"); null shows nothing new.</summary>
        public virtual Result InfoNextButtonClicked(object value, bool windowClosed)
        {
            return value == null || NullDefault.StringDefault.Equals(value) ? Result.Success : LoadRecord(value);
        }

        public virtual Result InfoPreviousButtonClicked(object value, bool windowClosed)
        {
            return value == null || NullDefault.StringDefault.Equals(value) ? Result.Success : LoadRecord(value);
        }

        /// <summary>
        /// The key of the row beside the one shown, in the grid of the list the viewer was opened from
        /// ("InfoViewerGridName", its column "LastZoomColumn", the shown key "InfoViewerInitVal"); null at either end.
        /// </summary>
        object Neighbour(int step)
        {
            GridState grid = ParentApplet != null ? ParentApplet.GetControlValue(GetStateValue(STATE_GridName) as string ?? "") as GridState : null;
            string column = GetStateValue(STATE_ZoomColumn) as string;
            object current = GetStateValue(STATE_InitVal);
            if (grid == null || grid.Data == null || column == null || current == null || !grid.Data.Table.Columns.Contains(column)) return null;
            for (int r = 0; r < grid.Data.Count; r++)
            {
                if (Equals(Convert.ToString(grid.Data[r][column]), Convert.ToString(current)))
                {
                    int next = r + step;
                    return next >= 0 && next < grid.Data.Count ? grid.Data[next][column] : null;
                }
            }
            return null;
        }

        /// <summary>A locked page (CmdSetPageState(true), after a decision) steps no more.</summary>
        public override bool Blocks(string handler)
        {
            return Page.Locked && (handler == "OnInfoNextClick" || handler == "OnInfoPreviousClick");
        }

        /// <summary>The Next button: shows the next row of the list.</summary>
        public Result OnInfoNextClick()
        {
            object next = Neighbour(1);
            if (next != null) SaveStateValue(STATE_InitVal, next);
            return InfoNextButtonClicked(next, false);
        }

        /// <summary>The Previous button: shows the previous row of the list.</summary>
        public Result OnInfoPreviousClick()
        {
            object previous = Neighbour(-1);
            if (previous != null) SaveStateValue(STATE_InitVal, previous);
            return InfoPreviousButtonClicked(previous, false);
        }

        /// <summary>Loads the record of the component with that CompList id by its key and opens the viewer.</summary>
        protected Result ShowRecord(string componentID, object key, string title)
        {
            SaveStateValue(STATE_ComponentName, componentID);
            Result result = LoadRecord(key);
            return result.IsSuccess ? result + OpenModalWindow(PageUrl, 600, 450, title) : result;
        }

        /// <summary>Loads the viewed component by its key.</summary>
        protected Result LoadRecord(object key)
        {
            BusinessComponent component = CompList.GetByID(GetStateValue(STATE_ComponentName) as string) as BusinessComponent;
            if (component == null)
            {
                return new Result(this, 1L, ResultSeverity.Error, GetType().Name + " has no component to show");
            }
            return component.LoadByKeyValue(key);
        }

        public Result OnCloseClick()
        {
            return CloseModalView(true);
        }
    }
}
