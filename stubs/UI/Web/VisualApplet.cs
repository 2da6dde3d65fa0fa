// Working replacement of the platform framework (stubs/, see README): applets, the server-side
// controllers of the pages, and the contract by which pages (and tests) drive them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
    /// <summary>The components of an applet, each created from its moniker and kept under an id.</summary>
    public class ComponentList
    {
        readonly VisualApplet m_applet;
        readonly Dictionary<string, object> m_components = new Dictionary<string, object>();
        readonly List<string> m_order = new List<string>();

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
            Put(id, component);
            return Result.Success;
        }

        /// <summary>Keeps a component made by the applet under the id.</summary>
        public Result Add(object component, string id)
        {
            Put(id, component);
            return Result.Success;
        }

        /// <summary>Keeps an object made elsewhere under the id.</summary>
        public void Put(string id, object component)
        {
            if (!m_components.ContainsKey(id)) m_order.Add(id);
            m_components[id] = component;
        }

        /// <summary>The id of the first component added, or null.</summary>
        public string FirstID { get { return m_order.FirstOrDefault(); } }

        public object GetByID(string id)
        {
            object component;
            return id != null && m_components.TryGetValue(id, out component) ? component : null;
        }
    }

    /// <summary>
    /// The applet's side of its page: the commands queued for the next rendering. Commands that set a
    /// control's value or attribute take effect on the applet's control state at once.
    /// </summary>
    public class AppletView
    {
        readonly VisualApplet m_applet;
        readonly List<PageCommand> m_commands = new List<PageCommand>();

        public AppletView(VisualApplet applet)
        {
            m_applet = applet;
        }

        public List<PageCommand> Commands { get { return m_commands; } }

        /// <summary>Whether the page is locked by CmdSetPageState(true) until the applet closes.</summary>
        public bool Locked { get; private set; }

        public Result AddCommand(PageCommand command)
        {
            m_commands.Add(command);
            CmdSetControlValue value = command as CmdSetControlValue;
            CmdSetControlAttribute attribute = command as CmdSetControlAttribute;
            CmdSetInternalButtonDisabled button = command as CmdSetInternalButtonDisabled;
            CmdSetCurrentTab tab = command as CmdSetCurrentTab;
            CmdChangeGridColumnVisibility column = command as CmdChangeGridColumnVisibility;
            if (command is CmdSetPageState) Locked = ((CmdSetPageState)command).Changed;
            if (value != null) return m_applet.SetControlValue(value.ControlID, value.Value);
            if (tab != null) return m_applet.SetControlAttribute(tab.TabPaneID, "CurrentTab", tab.TabPageID);
            if (column != null && m_applet.GetControlValue(column.GridID) is GridState)
            {
                GridColumn shown = ((GridState)m_applet.GetControlValue(column.GridID)).Columns[column.ColumnID];
                if (shown != null) shown.Hidden = column.Hidden;
            }
            if (attribute != null) return m_applet.SetControlAttribute(attribute.ControlID, attribute.Attribute, attribute.Value);
            if (button != null) return m_applet.SetControlAttribute(button.ButtonID, "disabled", button.Disabled);
            return Result.Success;
        }
    }

    /// <summary>The page (or test driver) that shows an applet's controls and can swap user controls into its containers.</summary>
    public interface IViewHost
    {
        void SwapView(string containerID, string url);
    }

    /// <summary>The view being worked on in this request: its control values and the control that raised the event.</summary>
    public class ViewContext
    {
        readonly VisualApplet m_applet;

        public ViewContext(VisualApplet applet)
        {
            m_applet = applet;
        }

        public System.Collections.IDictionary ControlValues { get { return m_applet.ControlValues; } }

        public string SourceID { get { return m_applet.EventSource; } }
    }

    /// <summary>
    /// An applet lives in the session under a window id. Opening it runs SetDefaultValues and InitView; its
    /// page then runs the first load once, posts control values, raises the applet's handlers by name and
    /// shows the queued commands. Controls are views of the applet's control values; a control bound to a
    /// component path (<c>Adjustment.Amount</c>: CompList id, then properties) writes posted values into the
    /// component and shows the component's value after each handler. Control ids are matched without their
    /// decoration (the part up to the last '$').
    /// </summary>
    public abstract class VisualApplet
    {
        readonly Dictionary<string, object> m_controlValues = new Dictionary<string, object>();
        readonly Dictionary<string, object> m_controls = new Dictionary<string, object>();
        readonly Dictionary<string, string> m_bindings = new Dictionary<string, string>();
        readonly HashSet<string> m_required = new HashSet<string>();
        readonly Dictionary<string, object> m_state = new Dictionary<string, object>();
        readonly Dictionary<string, Dictionary<string, object>> m_attributes = new Dictionary<string, Dictionary<string, object>>();
        readonly AppletView m_view;
        EventDelegate m_onClose;
        bool m_loaded;

        public string WindowID { get; private set; }
        public VisualApplet ParentApplet { get; private set; }
        public ServerApplication ServerApplication { get; private set; }
        public ComponentList CompList { get; private set; }

        public WelririxUser CurrentUser { get { return ServerApplication.CurrentUser; } }

        /// <summary>The applet's page; a shared base without a page of its own has none.</summary>
        protected virtual string PageUrl { get { return null; } }

        /// <summary>The folder of the pages, relative to the web root.</summary>
        protected string PagePath { get { return "~"; } }

        /// <summary>The page that shows this applet, set by SetViewPage or OpenModalWindow.</summary>
        public string ViewUrl { get; private set; }
        public string TabTitle { get; private set; }

        /// <summary>Where the browser shows this applet: its page with its window id; a user control (.ascx) shows in the host page.</summary>
        public string Address
        {
            get { return (ViewUrl.EndsWith(".ascx", StringComparison.OrdinalIgnoreCase) ? "~/AppletHost.aspx" : ViewUrl) + "?wid=" + WindowID; }
        }

        /// <summary>The id of the control that raised the current event (a box whose lookup button was pressed), or null.</summary>
        public string EventSource { get; set; }

        /// <summary>The applet's page: the commands queued for it.</summary>
        public AppletView Page { get { return m_view; } }

        /// <summary>The commands queued for the page since it last rendered.</summary>
        public List<PageCommand> Commands { get { return m_view.Commands; } }

        protected VisualApplet()
        {
            m_view = new AppletView(this);
        }

        /// <summary>The values of the page's controls, by id.</summary>
        internal System.Collections.IDictionary ControlValues { get { return m_controlValues; } }

        /// <summary>The page that shows the applet in this request.</summary>
        public IViewHost ViewHost { get; set; }

        /// <summary>Shows the user control (.ascx) in the container of the page, from now on.</summary>
        public Result SwapView(string containerID, string url)
        {
            m_controlValues[KeyOf(containerID)] = url;
            if (ViewHost != null) ViewHost.SwapView(containerID, url);
            return Result.Success;
        }

        /// <summary>The view of this request: the page whose event or load is being handled (an opener's, while it opens this applet).</summary>
        public ViewContext VContext { get { return new ViewContext(ServerApplication.ActiveApplet ?? this); } }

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
            MethodInfo initView = FindMethod("InitView", ref args);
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

        static string KeyOf(string controlID)
        {
            return controlID == null ? null : controlID.Substring(controlID.LastIndexOf('$') + 1);
        }

        /// <summary>A control of the page makes itself known: its binding to a component path and whether it must be filled.</summary>
        public void RegisterControl(string controlID, object control, string binding, bool required, object initialValue)
        {
            string key = KeyOf(controlID);
            m_controls[key] = control;
            if (!string.IsNullOrEmpty(binding)) m_bindings[key] = binding;
            if (required) m_required.Add(key);
            if (!m_controlValues.ContainsKey(key)) m_controlValues[key] = initialValue;
        }

        /// <summary>The first load of the view runs InitialLoad once and the grids read their data; every load shows the bound values.</summary>
        public Result LoadView()
        {
            ServerApplication.ActiveApplet = this;
            Result result = Result.Success;
            if (!m_loaded)
            {
                m_loaded = true;
                result = Invoke(GetType().GetMethod("InitialLoad", BindingFlags.NonPublic | BindingFlags.Instance), new object[0]);
                foreach (GridState grid in m_controlValues.Values.OfType<GridState>())
                {
                    grid.Refresh(true);
                }
            }
            ShowBoundValues();
            return Show(result);
        }

        /// <summary>A value the user posted: kept as the control's value and written into the bound component.</summary>
        public void PostValue(string controlID, object value)
        {
            string key = KeyOf(controlID);
            m_controlValues[key] = value;
            string path;
            if (m_bindings.TryGetValue(key, out path)) WritePath(path, value);
        }

        readonly Dictionary<string, string> m_followUps = new Dictionary<string, string>();

        /// <summary>After the handler, the follow-up handler runs too (a grid's changes, then their completion).</summary>
        public void RegisterFollowUp(string handler, string followUp)
        {
            m_followUps[handler] = followUp;
        }

        /// <summary>Calls the public handler of that name whose parameters fit the arguments, then its follow-up; a failure is shown.</summary>
        public Result RaiseEvent(string handler, params object[] args)
        {
            ServerApplication.ActiveApplet = this;
            if (Blocks(handler)) return Result.Success;
            MethodInfo method = FindMethod(handler, ref args);
            Result result = method == null
                ? new Result(this, 1L, ResultSeverity.Error, GetType().Name + " has no handler " + handler)
                : Invoke(method, args);
            string followUp;
            object[] none = new object[0];
            MethodInfo next = m_followUps.TryGetValue(handler, out followUp) ? FindMethod(followUp, ref none) : null;
            if (next != null) result += Invoke(next, none);
            ShowBoundValues();
            return Show(result);
        }

        /// <summary>Whether the handler may not run now; its buttons show disabled.</summary>
        public virtual bool Blocks(string handler)
        {
            return false;
        }

        /// <summary>Makes a grid of the page known: its state is its control value, its rows come from the bound component.</summary>
        public GridState RegisterGrid(string id, string componentId, string keyColumn, IEnumerable<GridColumn> columns)
        {
            object existing;
            GridState grid = m_controlValues.TryGetValue(id, out existing) ? existing as GridState : null;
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

        /// <summary>Whether the bound component of the control exists in this applet.</summary>
        public bool HasBoundComponent(string binding)
        {
            return binding != null && CompList.GetByID(binding.Split('.')[0]) != null;
        }

        void ShowBoundValues()
        {
            foreach (KeyValuePair<string, string> binding in m_bindings)
            {
                if (HasBoundComponent(binding.Value)) m_controlValues[binding.Key] = Format(ReadPath(binding.Value));
            }
        }

        /// <summary>A public property of the object's class, or of one of its interfaces.</summary>
        static PropertyInfo PropertyOf(object target, string name)
        {
            Type type = target.GetType();
            return type.GetProperty(name) ?? type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }

        /// <summary>The value at a component path, or null where a part of the path is missing.</summary>
        public object ReadPath(string path)
        {
            string[] parts = path.Split('.');
            object value = CompList.GetByID(parts[0]);
            for (int i = 1; value != null && i < parts.Length; i++)
            {
                PropertyInfo property = PropertyOf(value, parts[i]);
                value = property != null ? property.GetValue(value, null) : null;
            }
            return value;
        }

        void WritePath(string path, object value)
        {
            string[] parts = path.Split('.');
            object target = CompList.GetByID(parts[0]);
            for (int i = 1; target != null && i < parts.Length - 1; i++)
            {
                PropertyInfo step = PropertyOf(target, parts[i]);
                target = step != null ? step.GetValue(target, null) : null;
            }
            PropertyInfo property = target != null && parts.Length > 1 ? PropertyOf(target, parts[parts.Length - 1]) : null;
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, Parse(value, property.PropertyType), null);
            }
        }

        static object Parse(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(string)) return text;
            if (type == typeof(int)) return Converter.CastToInt(text);
            if (type == typeof(decimal)) return Converter.ConvertToDecimal(text);
            if (type == typeof(bool)) return text == "on" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(DateTime))
            {
                DateTime d;
                return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : NullDefault.DateTimeDefault;
            }
            return BusinessComponent.FromDbValue(text, type);
        }

        /// <summary>How a value shows in a control.</summary>
        public static string Format(object value)
        {
            if (value == null || value is DBNull) return NullDefault.StringDefault;
            if (value is decimal) return ((decimal)value).ToString("0.00", CultureInfo.InvariantCulture);
            if (value is DateTime) return (DateTime)value == NullDefault.DateTimeDefault ? "" : ((DateTime)value).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static int Depth(Type type)
        {
            int depth = 0;
            for (; type != null; type = type.BaseType) depth++;
            return depth;
        }

        /// <summary>The arguments for the method: as they are, or with the rest packed into its params array; null when they do not fit.</summary>
        static object[] Fit(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            bool packs = parameters.Length > 0 && parameters[parameters.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
            if (packs && !(args.Length == parameters.Length && args[args.Length - 1] is object[]) && args.Length >= parameters.Length - 1)
            {
                object[] rest = args.Skip(parameters.Length - 1).ToArray();
                args = args.Take(parameters.Length - 1).Concat(new object[] { rest }).ToArray();
            }
            if (args.Length != parameters.Length) return null;
            return parameters.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok) ? args : null;
        }

        /// <summary>The public method of that name for the arguments; of methods hidden with new, the most derived one.</summary>
        MethodInfo FindMethod(string name, ref object[] args)
        {
            object[] given = args;
            MethodInfo found = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name)
                .OrderByDescending(m => Depth(m.DeclaringType))
                .FirstOrDefault(m => Fit(m, given) != null);
            if (found != null) args = Fit(found, given);
            return found;
        }

        Result Invoke(MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(this, args) as Result ?? Result.Success;
            }
            catch (TargetInvocationException e)
            {
                ServerApplication.LogEntry(GetType().Name + "." + method.Name, new Result(this, 1L, ResultSeverity.Fatal, e.InnerException.ToString()));
                return new Result(this, 1L, ResultSeverity.Fatal, e.InnerException.Message);
            }
        }

        /// <summary>Queues a failed result's message for the page.</summary>
        public Result Show(Result result)
        {
            if (!result.IsSuccess)
            {
                Commands.Add(new CmdShowMessageBox(result.Message ?? result.ToString(), CmdShowMessageBox.MessageBoxType.Error));
            }
            return result;
        }

        #endregion

        #region For the applets

        public object NewComponent(string moniker, WelririxUser user)
        {
            return ServerApplication.NewComponent(moniker, user);
        }

        public T NewComponent<T>(WelririxUser user) where T : class
        {
            return ComponentFactory.Create<T>(ServerApplication.Database, user);
        }

        public T NewComponent<T>() where T : class
        {
            return NewComponent<T>(CurrentUser);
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

        /// <summary>Shows the applet in a window of its own; the size is the browser's business here.</summary>
        public Result OpenModalWindow(string url, int width, int height, string title)
        {
            ViewUrl = url;
            TabTitle = title;
            return Result.Success;
        }

        /// <summary>Shows the applet in a window of its own, without a title.</summary>
        public Result OpenWindow(string url, int width, int height)
        {
            return OpenModalWindow(url, width, height, null);
        }

        /// <summary>Closes a window opened with OpenWindow, as CloseModalView does.</summary>
        public Result CloseView(bool refreshParent, params object[] values)
        {
            return CloseModalView(refreshParent, values);
        }

        /// <summary>Opens a child applet by class name with InitView's arguments; its CloseModalView calls <paramref name="onClose"/>.</summary>
        public Result CallChildApplet(string appletClassName, EventDelegate onClose, params object[] initViewArgs)
        {
            VisualApplet child;
            Result result = ServerApplication.OpenApplet(appletClassName, this, out child, initViewArgs);
            if (child != null) child.m_onClose = onClose;
            return result;
        }

        /// <summary>Closes this applet: its state is cleaned up, the browser returns to the parent, whose callback gets the values.</summary>
        public Result CloseModalView(bool refreshParent, params object[] values)
        {
            CleanUpStateSettings();
            ServerApplication.CloseApplet(this);
            if (ParentApplet != null && m_onClose != null)
            {
                ParentApplet.Show(m_onClose(values));
            }
            return Result.Success;
        }

        public void SaveStateValue(string key, object value)
        {
            m_state[key] = value;
        }

        public object GetStateValue(string key)
        {
            object value;
            return m_state.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>The state value as a T, or T's default when there is none.</summary>
        public T GetStateValue<T>(string key)
        {
            object value = GetStateValue(key);
            return value is T ? (T)value : default(T);
        }

        public void ClearStateValue(string key)
        {
            m_state.Remove(key);
        }

        /// <summary>The text of the key in this applet's string table; the key itself when there is none.</summary>
        public string LoadLocalString(string key, params object[] formatArgs)
        {
            string text = ServerApplication.Strings.Find(this, key) ?? key;
            return formatArgs.Length > 0 ? string.Format(text, formatArgs) : text;
        }

        /// <summary>The id under which the page knows a control.</summary>
        public string GetDecoratedName(string controlID)
        {
            return "w" + WindowID + "$" + controlID;
        }

        /// <summary>The value of a control of the page: its text, or for a grid its GridState; null when there is none.</summary>
        public object GetControlValue(string controlID)
        {
            object value;
            return m_controlValues.TryGetValue(KeyOf(controlID), out value) ? value : null;
        }

        /// <summary>Joins the controls the applet built inside the page's controls (labels, comment boxes) that are not joined yet.</summary>
        public void JoinBuiltControls()
        {
            foreach (System.Web.UI.Control control in m_controls.Values.OfType<System.Web.UI.Control>().ToList())
            {
                foreach (IAppletControl built in Descendants(control).OfType<IAppletControl>().ToList())
                {
                    bool joined = built is ValueControl ? ((ValueControl)built).IsAttached : !(built is AppletContainer) || ((AppletContainer)built).IsAttached;
                    if (!joined) built.Attach(this);
                }
            }
        }

        static IEnumerable<System.Web.UI.Control> Descendants(System.Web.UI.Control parent)
        {
            foreach (System.Web.UI.Control child in parent.Controls)
            {
                yield return child;
                foreach (System.Web.UI.Control inner in Descendants(child)) yield return inner;
            }
        }

        /// <summary>Sets what a control shows, leaving its bound component as it is.</summary>
        public Result SetDisplayValue(string controlID, object value)
        {
            m_controlValues[KeyOf(controlID)] = value is string ? value : Format(value);
            return Result.Success;
        }

        /// <summary>A control got another id: its value, attributes and registration move along; it is no longer bound.</summary>
        public void RenameControl(string oldID, string newID)
        {
            string from = KeyOf(oldID), to = KeyOf(newID);
            object value;
            if (m_controls.TryGetValue(from, out value)) { m_controls[to] = value; m_controls.Remove(from); }
            if (m_controlValues.TryGetValue(from, out value)) { m_controlValues[to] = value; m_controlValues.Remove(from); }
            Dictionary<string, object> attributes;
            if (m_attributes.TryGetValue(from, out attributes)) { m_attributes[to] = attributes; m_attributes.Remove(from); }
            m_bindings.Remove(from);
            if (m_required.Remove(from)) m_required.Add(to);
        }

        /// <summary>Sets a control's value, as if the user had typed it: a bound control writes it into its component too.</summary>
        public Result SetControlValue(string controlID, object value)
        {
            string key = KeyOf(controlID);
            string path;
            if (m_bindings.TryGetValue(key, out path) && HasBoundComponent(path)) WritePath(path, value);
            m_controlValues[key] = value is string ? value : Format(value);
            return Result.Success;
        }

        /// <summary>The id of the first control whose id contains the part (decorated or not).</summary>
        string KeyContaining(string part)
        {
            part = KeyOf(part);
            return m_controlValues.ContainsKey(part) ? part : m_controlValues.Keys.FirstOrDefault(k => k.Contains(part));
        }

        public object GetControlValueContaining(string idPart)
        {
            string key = KeyContaining(idPart);
            return key != null ? m_controlValues[key] : null;
        }

        public Result SetControlValueContaining(string idPart, object value)
        {
            string key = KeyContaining(idPart);
            return key != null ? SetControlValue(key, value) : Result.Success;
        }

        /// <summary>
        /// Sets an attribute of a control: "Bind" binds it to a component path; others ("Visible",
        /// "enabled", "disabled") are kept for the control to render by.
        /// </summary>
        public Result SetControlAttribute(string controlID, string attribute, object value)
        {
            string key = KeyOf(controlID);
            if (attribute == "Bind")
            {
                m_bindings[key] = Converter.CastToString(value);
                ShowBoundValues();
                return Result.Success;
            }
            Dictionary<string, object> attributes;
            if (!m_attributes.TryGetValue(key, out attributes)) m_attributes[key] = attributes = new Dictionary<string, object>();
            attributes[attribute.ToLowerInvariant()] = value;
            return Result.Success;
        }

        /// <summary>An attribute set on a control, or null.</summary>
        public object GetControlAttribute(string controlID, string attribute)
        {
            Dictionary<string, object> attributes;
            object value;
            return m_attributes.TryGetValue(KeyOf(controlID), out attributes) && attributes.TryGetValue(attribute.ToLowerInvariant(), out value) ? value : null;
        }

        /// <summary>The control of the page with that id, or null.</summary>
        public object FindControl(string controlID)
        {
            object control;
            return m_controls.TryGetValue(KeyOf(controlID), out control) ? control : null;
        }

        /// <summary>The control of the page with that id if it is a T, or null.</summary>
        public T FindControl<T>(string controlID) where T : class
        {
            return FindControl(controlID) as T;
        }

        /// <summary>Required-field validation: every required control must have a value; each empty one gets a message.</summary>
        public bool ValidatePageControls()
        {
            bool valid = true;
            foreach (string key in m_required)
            {
                if (Format(GetControlValue(key)).Trim().Length == 0)
                {
                    valid = false;
                    Page.AddCommand(new CmdSetValidationMsg(key, ServerApplication.Strings.Find(typeof(VisualApplet), "Required") ?? "Required"));
                }
            }
            return valid;
        }

        public Result OpenMessageBox(string text)
        {
            return Page.AddCommand(new CmdShowMessageBox(text));
        }

        public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type)
        {
            return Page.AddCommand(new CmdShowMessageBox(text, type));
        }

        EventDelegate m_onAnswer;

        /// <summary>A box asking a question; the callback gets the name of the button pressed ("Yes", "No").</summary>
        public Result OpenMessageBox(string text, EventDelegate onAnswer, CmdShowMessageBox.MessageBoxButton buttons)
        {
            return OpenMessageBox(text, CmdShowMessageBox.MessageBoxType.YesNo, onAnswer, buttons);
        }

        public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type, EventDelegate onAnswer, CmdShowMessageBox.MessageBoxButton defaultButton)
        {
            m_onAnswer = onAnswer;
            return Page.AddCommand(new CmdShowMessageBox(text, CmdShowMessageBox.MessageBoxType.YesNo));
        }

        /// <summary>The user answered the open question with that button.</summary>
        public Result Answer(string button)
        {
            EventDelegate onAnswer = m_onAnswer;
            m_onAnswer = null;
            ServerApplication.ActiveApplet = this;
            Result result = onAnswer != null ? Show(onAnswer(button)) : Result.Success;
            ShowBoundValues();
            return result;
        }

        /// <summary>Shows a validation message at a control (a grid column is named "grid!column").</summary>
        public Result SetValidationMessage(string controlID, string message)
        {
            return Page.AddCommand(new CmdSetValidationMsg(controlID, message));
        }

        /// <summary>Makes the tab page current and shows its user control in the tab pane's content container.</summary>
        public Result FillTab(string sourceID, string tabPageID, string url)
        {
            TabPane pane = m_controls.Values.OfType<TabPane>().FirstOrDefault(p => p.Tabs.Any(t => t.ID == tabPageID));
            if (pane == null) return new Result(this, 1L, ResultSeverity.Error, "No tab page " + tabPageID);
            SetControlAttribute(pane.ID, "CurrentTab", tabPageID);
            return SwapView(pane.ContentContainer, url);
        }

        /// <summary>The value of the control whose id contains the text, as a T (T's default when it is none).</summary>
        public object GetControlValContaining(string idPart)
        {
            return GetControlValueContaining(idPart);
        }

        public T GetControlValContaining<T>(string idPart)
        {
            object value = GetControlValueContaining(idPart);
            return value is T ? (T)value : default(T);
        }

        /// <summary>The grids of the page.</summary>
        protected IEnumerable<GridState> Grids { get { return m_controlValues.Values.OfType<GridState>(); } }

        /// <summary>Reads the bound data of every grid of the page again.</summary>
        protected void RefreshGrids()
        {
            foreach (GridState grid in Grids) grid.Refresh(true);
        }

        const string GenericSearch = "Welririx.Search.GenericSearchApplet";

        /// <summary>
        /// Opens the generic search window for the component bound to the control that raised the event
        /// (the path's last property is searched for the control's text); it closes with [GridState].
        /// </summary>
        public Result OpenGenericSearchWindow(EventDelegate onClose, bool modal, bool multiSelect, string title = null)
        {
            string path;
            if (EventSource == null || !m_bindings.TryGetValue(KeyOf(EventSource), out path))
            {
                return new Result(this, 1L, ResultSeverity.Error, "The search has no bound control to search for");
            }
            return OpenSearchFor(path, onClose, title);
        }

        Result OpenSearchFor(string path, EventDelegate onClose, string title)
        {
            int dot = path.LastIndexOf('.');
            object owner = dot > 0 ? ReadPath(path.Substring(0, dot)) : null;
            if (owner == null)
            {
                return new Result(this, 1L, ResultSeverity.Error, "Nothing to search at " + path);
            }
            return CallChildApplet(GenericSearch, onClose, owner.GetType().FullName, path.Substring(dot + 1), Format(ReadPath(path)), title ?? "Search");
        }

        /// <summary>Opens a search for the property at the path of the component; the chosen row's value reaches the boxes bound there as if typed, and their change handlers run.</summary>
        public Result SystemPopupSearch(string componentMoniker, string propertyPath)
        {
            object root = CompList.GetByID(propertyPath.Split('.')[0]);
            Type type = ComponentFactory.FindType(componentMoniker);
            if (root == null || type == null || !type.IsInstanceOfType(root))
            {
                return new Result(this, 1L, ResultSeverity.Error, "No component " + componentMoniker + " for " + propertyPath);
            }
            string field = propertyPath.Substring(propertyPath.LastIndexOf('.') + 1);
            return OpenSearchFor(propertyPath, args =>
            {
                GridState chosen = args.Length > 0 ? args[0] as GridState : null;
                if (chosen != null && chosen.SelectedRows.Count > 0)
                {
                    object value = chosen.SelectedRows[0].Cells.GetByInternalColumnID(field).Value;
                    WritePath(propertyPath, value);
                    foreach (string key in m_bindings.Where(b => b.Value == propertyPath).Select(b => b.Key).ToList())
                    {
                        PostValue(key, value);
                        EditBox box = m_controls[key] as EditBox;
                        if (box != null && !string.IsNullOrEmpty(box.OnChange)) RaiseEvent(box.OnChange);
                    }
                }
                return Result.Success;
            }, null);
        }

        #endregion
    }

    /// <summary>An applet opened by another one (or by the start page) in a window of its own.</summary>
    public abstract class ChildVisualApplet : VisualApplet
    {
    }
}
