// Working replacement of the platform framework (stubs/, see README): applets shown inside a container of
// another page (dashboard panels), and the dashboard's preference types.
using System;
using System.Collections.Generic;
using Welririx.Core;

namespace Welririx.UI.Web
{
    /// <summary>An applet whose view is a user control swapped into a container of its host's page.</summary>
    public abstract class ContainedVisualApplet : VisualApplet
    {
        /// <summary>Keeps what the applet holds in fields; called after each request.</summary>
        protected virtual void SaveStateSettings()
        {
        }

        /// <summary>Restores what SaveStateSettings kept; called before each request.</summary>
        protected virtual Result RetrieveStateSettings()
        {
            return Result.Success;
        }

        public virtual Result OnValidate()
        {
            return Result.Success;
        }

        /// <summary>The host keeps the applet's fields at the end of a request ...</summary>
        internal void KeepState()
        {
            SaveStateSettings();
        }

        /// <summary>... and gives them back at the start of the next.</summary>
        internal Result RestoreState()
        {
            return RetrieveStateSettings();
        }

    }
}

namespace Welririx.Core.Prefs
{
    /// <summary>A dashboard item's settings of one user.</summary>
    [Serializable]
    public class MyWelririxItemUserConfig
    {
        public string Title { get; set; }
        /// <summary>Minutes between refreshes.</summary>
        public int RefreshRate { get; set; }
    }

    /// <summary>The settings panel of a dashboard item.</summary>
    public interface IMyWelririxPreferenceApplet
    {
        string PreferenceView { get; }
        Result InitView(MyWelririxItemUserConfig config, Dictionary<string, object> tempPreferences);
        Result OnValidate();
        Result StorePreferences(Dictionary<string, object> prefs);
    }
}
