// Working replacement of the platform framework (stubs/, see README): read-only viewers of one record.
using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.UI.Web
{
    /// <summary>
    /// A viewer of one record: the component kept under the CompList id in state "InfoViewerComponentName",
    /// loaded by its key and shown on the viewer's page of bound boxes.
    /// </summary>
    public abstract class InfoViewerApplet : ChildVisualApplet
    {
        protected const string STATE_ComponentName = "InfoViewerComponentName";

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
