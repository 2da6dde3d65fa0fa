// Working replacement of the platform framework (stubs/, see README): the dashboard. Its items each show a
// to-do list with its title; an item's settings panel (an IMyWelririxPreferenceApplet) is shown in the
// container "UserControlContainer1" of the panel page, and saving it keeps the user's filter preferences
// and the item's title and refresh rate (in the user's preferences, as "Dashboard.<item>.Title" and ".RefreshRate").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Prefs;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
    /// <summary>Opens an item's settings panel and saves it, for the panel page (or a test).</summary>
    public static class DashboardPanelHost
    {
        public const string PageUrl = "~/DashboardPanel.aspx";
        const string ItemKey = "DashboardItem";
        const string ConfigKey = "DashboardItemConfig";

        /// <summary>The name of the user's preference that keeps a setting ("Title", "RefreshRate") of the item.</summary>
        static string PreferenceName(object itemID, string setting)
        {
            return "Dashboard." + itemID + "." + setting;
        }

        /// <summary>The item's title and refresh rate (minutes) as the user saved them, else the defaults.</summary>
        public static MyWelririxItemUserConfig ConfigOf(WelririxUser user, string itemID, string defaultTitle, int defaultRefreshRate)
        {
            object title = user.Preferences.Get(PreferenceName(itemID, "Title"));
            int rate;
            return new MyWelririxItemUserConfig
            {
                Title = title != null ? title.ToString() : defaultTitle,
                RefreshRate = int.TryParse(Convert.ToString(user.Preferences.Get(PreferenceName(itemID, "RefreshRate"))), out rate) ? rate : defaultRefreshRate
            };
        }

        /// <summary>Opens the item's panel applet on the panel page with the item's settings and no unsaved preferences.</summary>
        public static Result Open(ServerApplication app, string itemID, string panelClass, MyWelririxItemUserConfig config, out VisualApplet panel)
        {
            Result result = app.OpenHosted(panelClass, PageUrl, out panel, config, new Dictionary<string, object>());
            if (panel != null)
            {
                panel.SaveStateValue(ItemKey, itemID);
                panel.SaveStateValue(ConfigKey, config);
                ((ContainedVisualApplet)panel).KeepState();
            }
            return result;
        }

        /// <summary>
        /// When the panel's values are valid, saves its preferences and the item's title and refresh rate for the
        /// user and goes back to the dashboard; otherwise shows why and saves nothing.
        /// </summary>
        public static Result Save(VisualApplet panel)
        {
            Result result = panel.Show(((ContainedVisualApplet)panel).OnValidate());
            if (!result.IsSuccess) return result;
            Dictionary<string, object> prefs = new Dictionary<string, object>();
            result += panel.Show(((IMyWelririxPreferenceApplet)panel).StorePreferences(prefs));
            if (!result.IsSuccess) return result;
            Preferences saved = panel.CurrentUser.Preferences;
            foreach (KeyValuePair<string, object> pref in prefs) saved.Set(pref.Key, pref.Value);
            object item = panel.GetStateValue(ItemKey);
            MyWelririxItemUserConfig config = (MyWelririxItemUserConfig)panel.GetStateValue(ConfigKey);
            config.Title = Convert.ToString(panel.GetControlValue("eb_DashboardTitle"));
            int rate;
            if (int.TryParse(Convert.ToString(panel.GetControlValue("eb_DashboardRefresh")), out rate) && rate > 0) config.RefreshRate = rate;
            saved.Set(PreferenceName(item, "Title"), config.Title);
            saved.Set(PreferenceName(item, "RefreshRate"), config.RefreshRate);
            return result + Close(panel);
        }

        /// <summary>Closes the panel and goes back to the dashboard.</summary>
        public static Result Close(VisualApplet panel)
        {
            Result result = panel.CloseModalView(false);
            panel.ServerApplication.Navigation = "~/Dashboard.aspx";
            return result;
        }
    }
}

namespace Welririx.UI.Web.Controls
{
    /// <summary>A dashboard item (in the dashboard's markup): a to-do list applet with its settings panel applet.</summary>
    public class DashboardItem : Control
    {
        public string Title { get; set; }
        public string ListApplet { get; set; }
        public string PreferenceApplet { get; set; }
        /// <summary>Minutes between refreshes, until the user sets them.</summary>
        public int RefreshRate { get; set; }

        MyWelririxItemUserConfig m_config;

        /// <summary>The user's settings of the item, read once a request.</summary>
        public MyWelririxItemUserConfig Config
        {
            get { return m_config ?? (m_config = DashboardPanelHost.ConfigOf(ServerApplication.Current.CurrentUser, ID, Title, RefreshRate > 0 ? RefreshRate : 5)); }
        }

        /// <summary>The list, read afresh (the list applet this item showed before is closed), in a form that posts to its to-do list page.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            ServerApplication app = ServerApplication.Current;
            VisualApplet list = app.GetApplet(Page.Session["Dashboard." + ID] as string);
            if (list != null) app.CloseApplet(list);
            app.OpenHosted(ListApplet, "~/ToDoList.aspx", out list);
            app.Navigation = null;
            MyWelririxItemUserConfig config = Config;
            writer.Write("<div class=\"w-group\"><h2>{0}</h2><p>Refreshes every {1} min. <a href=\"Dashboard.aspx?settings={2}\">Settings</a>",
                HttpUtility.HtmlEncode(config.Title), config.RefreshRate, HttpUtility.UrlEncode(ID));
            if (list != null)
            {
                Page.Session["Dashboard." + ID] = list.WindowID;
                ToDoListHost host = new ToDoListHost(list);
                list.Show(host.Start());
                writer.Write(" <a href=\"{0}\">Open the list</a></p><form method=\"post\" action=\"{0}\">", HttpUtility.HtmlAttributeEncode(list.Address.TrimStart('~', '/')));
                host.Grid.RenderControl(writer);
                writer.Write("</form>");
            }
            writer.Write("</div>");
        }
    }

    /// <summary>The dashboard: its items; <c>?settings=</c> an item's id opens that item's settings panel.</summary>
    public class DashboardPage : System.Web.UI.Page
    {
        IEnumerable<DashboardItem> Items { get { return Controls.OfType<DashboardItem>(); } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string settings = Request.QueryString["settings"];
            DashboardItem item = Items.FirstOrDefault(i => i.ID == settings);
            VisualApplet panel;
            if (item != null && DashboardPanelHost.Open(ServerApplication.Current, item.ID, item.PreferenceApplet, item.Config, out panel).IsSuccess && panel != null)
            {
                ServerApplication.Current.Navigation = null;
                Response.Redirect(panel.Address, true);
                return;
            }
            if (Items.Any()) Response.AddHeader("Refresh", (Items.Min(i => i.Config.RefreshRate) * 60).ToString());
        }
    }

    /// <summary>The page of a dashboard item's settings panel: Save keeps the settings when they are valid, Cancel drops them.</summary>
    public class DashboardPanelPage : Page
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Applet != null) Applet.Show(((ContainedVisualApplet)Applet).RestoreState());
        }

        protected override void HandlePost()
        {
            string button = Request.Form["__wbutton"];
            if (button == "Save") DashboardPanelHost.Save(Applet);
            else if (button == "Cancel") DashboardPanelHost.Close(Applet);
        }

        protected override void OnPreRender(EventArgs e)
        {
            ((ContainedVisualApplet)Applet).KeepState();
            base.OnPreRender(e);
        }
    }
}
