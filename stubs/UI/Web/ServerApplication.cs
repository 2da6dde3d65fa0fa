// Working replacement of the platform framework (stubs/, see README): the site, the per-session server
// application, its component registry and its applet windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.UI.Web
{
    /// <summary>A web root (src/) with its database and string tables.</summary>
    public class Site
    {
        static Site s_current;

        public Site(string rootPath, string databasePath)
        {
            RootPath = rootPath;
            string data = Path.Combine(rootPath, "App_Data");
            Database = Database.OpenOrCreate(databasePath, Path.Combine(data, "schema.sql"), Path.Combine(data, "seed.sql"));
            Strings = new LocalStrings(Path.Combine(data, "LocalStrings.ini"));
        }

        public string RootPath { get; private set; }
        public Database Database { get; private set; }
        public LocalStrings Strings { get; private set; }

        /// <summary>The site of the running web application; Web.config's DatabasePath is relative to the root.</summary>
        public static Site Current
        {
            get
            {
                lock (typeof(Site))
                {
                    if (s_current == null)
                    {
                        string root = HttpRuntime.AppDomainAppPath;
                        s_current = new Site(root, Path.Combine(root, WebConfigurationManager.AppSettings["DatabasePath"] ?? "App_Data/billing.db"));
                    }
                    return s_current;
                }
            }
        }
    }

    /// <summary>
    /// The server side of one user's session: who is signed in, the components it creates and the applets
    /// it has open, each under a window id.
    /// </summary>
    public class ServerApplication
    {
        const string SessionKey = "Welririx.ServerApplication";
        readonly Dictionary<string, VisualApplet> m_applets = new Dictionary<string, VisualApplet>();
        int m_lastWindow;

        public ServerApplication(Site site, WelririxUser user)
        {
            Site = site;
            CurrentUser = user;
        }

        /// <summary>The session's application; a new session acts as the employee of the ActAsEmployeeID setting.</summary>
        public static ServerApplication Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                ServerApplication app = context.Session[SessionKey] as ServerApplication;
                if (app == null)
                {
                    Site site = Site.Current;
                    app = new ServerApplication(site, WelririxUser.SignInAs(site.Database, WebConfigurationManager.AppSettings["ActAsEmployeeID"]));
                    context.Session[SessionKey] = app;
                }
                return app;
            }
        }

        public Site Site { get; private set; }
        public Database Database { get { return Site.Database; } }
        public LocalStrings Strings { get { return Site.Strings; } }
        public Welririx.Core.ConfigurationNew.ConfigContext ConfigContext { get { return new Welririx.Core.ConfigurationNew.ConfigContext(Path.Combine(Site.RootPath, "App_Data")); } }
        public WelririxUser CurrentUser { get; private set; }

        /// <summary>Sign-in stand-in: act as another employee; the open applets are dropped.</summary>
        public Result SignInAs(string employeeID)
        {
            WelririxUser user = WelririxUser.SignInAs(Database, employeeID);
            if (user == null) return Result.NoDataFound(this, "No employee " + employeeID);
            CurrentUser = user;
            m_applets.Clear();
            return Result.Success;
        }

        public Result LogEntry(string source, Result result)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("s") + " " + source + ": " + result);
            return Result.Success;
        }

        public object NewComponent(string moniker, WelririxUser user)
        {
            return ComponentFactory.Create(moniker, Database, user);
        }

        /// <summary>A component of the class named like the interface, for the current user.</summary>
        public T NewComponent<T>() where T : class
        {
            return ComponentFactory.Create<T>(Database, CurrentUser);
        }

        public T NewComponent<T>(WelririxUser user) where T : class
        {
            return ComponentFactory.Create<T>(Database, user);
        }

        public DateTime GetDateToday()
        {
            return DateTime.Today;
        }

        /// <summary>The applet whose page is being handled in this request.</summary>
        public VisualApplet ActiveApplet { get; set; }

        /// <summary>Where the browser goes next (an opened applet's page, or back after a close); null to stay.</summary>
        public string Navigation { get; set; }

        /// <summary>
        /// Creates an applet by class name, gives it a window id, runs SetDefaultValues and then the public
        /// InitView whose parameters fit the arguments. An applet that sets no view page opens nothing.
        /// </summary>
        public Result OpenApplet(string className, VisualApplet parent, out VisualApplet applet, params object[] initViewArgs)
        {
            return Open(className, parent, null, out applet, initViewArgs);
        }

        /// <summary>Opens an applet that has no page of its own (a to-do list, a settings panel) in the host page given.</summary>
        public Result OpenHosted(string className, string hostUrl, out VisualApplet applet, params object[] initViewArgs)
        {
            return Open(className, null, hostUrl, out applet, initViewArgs);
        }

        Result Open(string className, VisualApplet parent, string hostUrl, out VisualApplet applet, params object[] initViewArgs)
        {
            applet = null;
            Type type = ComponentFactory.FindType(className);
            if (type == null || !typeof(VisualApplet).IsAssignableFrom(type))
            {
                return new Result(this, 1L, ResultSeverity.Error, "No applet " + className);
            }
            VisualApplet created = (VisualApplet)Activator.CreateInstance(type);
            created.Attach(this, (++m_lastWindow).ToString(), parent);
            Result result = created.Start(initViewArgs);
            if (result.IsSuccess && created.ViewUrl == null && hostUrl != null) created.SetViewPage(hostUrl);
            if (result.IsSuccess && created.ViewUrl != null)
            {
                m_applets[created.WindowID] = created;
                applet = created;
                Navigation = created.Address;
            }
            else if (!result.IsSuccess)
            {
                LogEntry("OpenApplet " + className, result);
            }
            return result;
        }

        /// <summary>Drops a closed applet; the browser returns to its parent, or to the start page.</summary>
        public void CloseApplet(VisualApplet applet)
        {
            m_applets.Remove(applet.WindowID);
            Navigation = applet.ParentApplet != null ? applet.ParentApplet.Address : "~/Default.aspx";
        }

        public VisualApplet GetApplet(string windowID)
        {
            VisualApplet applet;
            return windowID != null && m_applets.TryGetValue(windowID, out applet) ? applet : null;
        }
    }
}
