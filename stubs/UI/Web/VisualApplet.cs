// Working replacement of the platform framework (stubs/, see README): applets, the server-side
// controllers of the pages, and the contract by which pages (and tests) drive them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
    /// <summary>The components of an applet, each created from its moniker and kept under an id.</summary>
    public class ComponentList
    {
        readonly VisualApplet m_applet;
        readonly Dictionary<string, object> m_components = new Dictionary<string, object>();

        public ComponentList(VisualApplet applet)
        {
            m_applet = applet;
        }

        public Result Add(string moniker, string id)
        {
            object component = m_applet.ServerApplication.NewComponent(moniker, m_applet.CurrentUser);
            if (component == null)
            {
                return new Result(this, 1L, ResultSeverity.Error, "No component " + moniker);
            }
            m_components[id] = component;
            return Result.Success;
        }

        public object GetByID(string id)
        {
            object component;
            return id != null && m_components.TryGetValue(id, out component) ? component : null;
        }
    }

    /// <summary>
    /// An applet lives in the session under a window id. Opening it runs SetDefaultValues and InitView; its
    /// page then runs the first load once, posts control values, raises the applet's handlers by name and
    /// shows the queued commands.
    /// </summary>
    public abstract class VisualApplet
    {
        readonly Dictionary<string, object> m_controlValues = new Dictionary<string, object>();
        readonly List<PageCommand> m_commands = new List<PageCommand>();
        bool m_loaded;

        public string WindowID { get; private set; }
        public VisualApplet ParentApplet { get; private set; }
        public ServerApplication ServerApplication { get; private set; }
        public ComponentList CompList { get; private set; }

        public WelririxUser CurrentUser { get { return ServerApplication.CurrentUser; } }

        protected abstract string PageUrl { get; }

        /// <summary>The folder of the pages, relative to the web root.</summary>
        protected string PagePath { get { return "~"; } }

        /// <summary>The page that shows this applet, set by SetViewPage.</summary>
        public string ViewUrl { get; private set; }
        public string TabTitle { get; private set; }

        /// <summary>The commands queued for the page since it last rendered.</summary>
        public List<PageCommand> Commands { get { return m_commands; } }

        internal void Attach(ServerApplication application, string windowID, VisualApplet parent)
        {
            ServerApplication = application;
            WindowID = windowID;
            ParentApplet = parent;
            CompList = new ComponentList(this);
        }

        /// <summary>SetDefaultValues, then the public InitView whose parameters fit the arguments.</summary>
        internal Result Start(object[] args)
        {
            Result result = SetDefaultValues();
            if (!result.IsSuccess) return result;
            MethodInfo initView = FindMethod("InitView", args);
            if (initView == null)
            {
                return new Result(this, 1L, ResultSeverity.Error, GetType().Name + " has no InitView for " + args.Length + " arguments");
            }
            return result + Invoke(initView, args);
        }

        protected virtual Result SetDefaultValues()
        {
            return Result.Success;
        }

        public virtual Result InitView()
        {
            return SetViewPage(PageUrl);
        }

        protected virtual Result InitialLoad()
        {
            return Result.Success;
        }

        protected virtual void CleanUpStateSettings()
        {
        }

        #region The page's side

        /// <summary>The first load of the view: InitialLoad runs once, then the grids read their data.</summary>
        public Result LoadView()
        {
            if (m_loaded) return Result.Success;
            m_loaded = true;
            Result result = InitialLoad();
            foreach (GridState grid in m_controlValues.Values.OfType<GridState>())
            {
                grid.Refresh(true);
            }
            return Show(result);
        }

        /// <summary>Calls the public handler of that name whose parameters fit the arguments; a failure is shown.</summary>
        public Result RaiseEvent(string handler, params object[] args)
        {
            MethodInfo method = FindMethod(handler, args);
            if (method == null)
            {
                return Show(new Result(this, 1L, ResultSeverity.Error, GetType().Name + " has no handler " + handler));
            }
            return Show(Invoke(method, args));
        }

        /// <summary>Makes a grid of the page known: its state is its control value, its rows come from the bound component.</summary>
        public GridState RegisterGrid(string id, string componentId, string keyColumn, IEnumerable<GridColumn> columns)
        {
            GridState grid = m_controlValues.TryGetValue(id, out object existing) ? existing as GridState : null;
            if (grid == null)
            {
                grid = new GridState(id, keyColumn, columns, () => DataOf(componentId));
                m_controlValues[id] = grid;
            }
            return grid;
        }

        DataView DataOf(string componentId)
        {
            IDataViewSource source = CompList.GetByID(componentId) as IDataViewSource;
            return source != null ? source.GetDataView() : null;
        }

        MethodInfo FindMethod(string name, object[] args)
        {
            return GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && m.GetParameters().Length == args.Length)
                .FirstOrDefault(m => m.GetParameters().Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok));
        }

        Result Invoke(MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(this, args) as Result ?? Result.Success;
            }
            catch (TargetInvocationException e)
            {
                Result failure = new Result(this, 1L, ResultSeverity.Fatal, e.InnerException.Message);
                ServerApplication.LogEntry(GetType().Name + "." + method.Name, new Result(this, 1L, ResultSeverity.Fatal, e.InnerException.ToString()));
                return failure;
            }
        }

        Result Show(Result result)
        {
            if (!result.IsSuccess)
            {
                m_commands.Add(new CmdShowMessageBox(result.Message ?? result.ToString(), CmdShowMessageBox.MessageBoxType.Error));
            }
            return result;
        }

        #endregion

        #region For the applets

        public object NewComponent(string moniker, WelririxUser user)
        {
            return ServerApplication.NewComponent(moniker, user);
        }

        public Result SetViewPage(string url)
        {
            ViewUrl = url;
            return Result.Success;
        }

        public Result SetViewTabTitle(string title)
        {
            TabTitle = title;
            return Result.Success;
        }

        /// <summary>The value of a control of the page: its text, or for a grid its GridState; null when there is none.</summary>
        public object GetControlValue(string controlID)
        {
            object value;
            return m_controlValues.TryGetValue(controlID, out value) ? value : null;
        }

        public Result OpenMessageBox(string text)
        {
            m_commands.Add(new CmdShowMessageBox(text));
            return Result.Success;
        }

        #endregion
    }
}
