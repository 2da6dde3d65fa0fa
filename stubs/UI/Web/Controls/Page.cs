// Working replacement of the platform framework (stubs/, see README): the base of the applets' pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A page of an applet. It finds its applet by the window id in the query string (<c>wid</c>); a GET
    /// runs the applet's first load, a POST hands the posted values to the applet and raises the handler
    /// named by the button pressed (<c>__wbutton</c>) or by a changed box (<c>__wevent</c>, with its source <c>__wsource</c>). The header, the title and the queued commands are shown
    /// above the form's controls.
    /// </summary>
    public class Page : System.Web.UI.Page, IViewHost
    {
        public string HeaderTitle { get; set; }

        readonly Dictionary<string, string> m_validation = new Dictionary<string, string>();
        readonly HashSet<string> m_focus = new HashSet<string>();

        static string KeyOf(string controlID)
        {
            return controlID.Substring(controlID.LastIndexOf('$') + 1);
        }

        /// <summary>The validation message the applet queued for the control, or null.</summary>
        public string ValidationMessageOf(string controlID)
        {
            string message;
            return m_validation.TryGetValue(KeyOf(controlID), out message) ? message : null;
        }

        public bool HasFocus(string controlID)
        {
            return m_focus.Contains(KeyOf(controlID));
        }

        /// <summary>The applet this page shows.</summary>
        public VisualApplet Applet { get; private set; }

        IEnumerable<IAppletControl> AppletControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is IAppletControl) yield return (IAppletControl)child;
                foreach (IAppletControl inner in AppletControls(child)) yield return inner;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Applet = ServerApplication.Current.GetApplet(Request.QueryString["wid"]);
            if (Applet == null)
            {
                Response.Redirect("~/Default.aspx", true);
                return;
            }
            if (Applet.ViewUrl.EndsWith(".ascx", StringComparison.OrdinalIgnoreCase))
            {
                // The applet's view is a user control: this page hosts it.
                ((Control)Form ?? this).Controls.Add(LoadControl(Applet.ViewUrl));
            }
            LoadContainers(this);
            foreach (IAppletControl control in AppletControls(this)) control.Attach(Applet);
            Applet.ViewHost = this;
        }

        /// <summary>Loads the user control into the container (found by id or client id) now, and joins its controls to the applet.</summary>
        public void SwapView(string containerID, string url)
        {
            UserControlContainer container = FindIn(this, containerID) as UserControlContainer;
            if (container == null) return;
            container.Controls.Clear();
            container.Controls.Add(LoadControl(url));
            LoadContainers(container);
            foreach (IAppletControl control in AppletControls(container)) control.Attach(Applet);
            m_swapped.Add(container);
        }

        readonly List<UserControlContainer> m_swapped = new List<UserControlContainer>();

        static Control FindIn(Control parent, string id)
        {
            foreach (Control child in parent.Controls)
            {
                Control found = child.ID == id || child.ClientID == id ? child : FindIn(child, id);
                if (found != null) return found;
            }
            return null;
        }

        void LoadContainers(Control parent)
        {
            foreach (Control child in parent.Controls.Cast<Control>().ToList())
            {
                if (child is UserControlContainer) ((UserControlContainer)child).Load(Applet);
                LoadContainers(child);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Request.HttpMethod == "POST")
            {
                Applet.EventSource = Request.Form["__wsource"];
                foreach (IAppletControl control in AppletControls(this)) control.ReadPost(Applet, Request.Form);
                HandlePost();
            }
            else
            {
                Applet.LoadView();
            }
            string next = ServerApplication.Current.Navigation;
            ServerApplication.Current.Navigation = null;
            if (next != null) Response.Redirect(next, true);
        }

        /// <summary>Raises the handler named by the button pressed or the box changed.</summary>
        protected virtual void HandlePost()
        {
            string handler = string.IsNullOrEmpty(Request.Form["__wevent"]) ? Request.Form["__wbutton"] : Request.Form["__wevent"];
            if (!string.IsNullOrEmpty(Request.Form["__wanswer"])) Applet.Answer(Request.Form["__wanswer"]);
            else if (!string.IsNullOrEmpty(handler)) Applet.RaiseEvent(handler);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Controls the applet built in this request are joined now; the shapes of the containers it
            // swapped views into are kept for the next requests.
            Applet.JoinBuiltControls();
            foreach (UserControlContainer container in m_swapped.Where(c => c.Page == this))
            {
                Applet.SaveStateValue(ControlShape.StateKey + container.ID, ControlShape.Capture(container));
            }
            StringBuilder top = new StringBuilder();
            top.Append("<script>function wPost(e, h, s) { var f = e.form; f.__wevent.value = h; f.__wsource.value = s || e.name; f.submit(); }</script>");
            top.Append("<input type=\"hidden\" name=\"__wevent\" /><input type=\"hidden\" name=\"__wsource\" />");
            top.Append("<div class=\"w-header\"><a href=\"Default.aspx\">Start page</a></div>");
            string title = HeaderTitle ?? Applet.TabTitle ?? (Header != null ? Title : null);
            top.AppendFormat("<h1>{0}</h1>", HttpUtility.HtmlEncode(title));
            foreach (PageCommand command in Applet.Commands)
            {
                CmdShowMessageBox box = command as CmdShowMessageBox;
                CmdSetValidationMsg validation = command as CmdSetValidationMsg;
                if (box != null)
                    top.AppendFormat("<div class=\"w-message w-{0}\">{1}{2}</div>", box.Type.ToString().ToLowerInvariant(), HttpUtility.HtmlEncode(box.Text),
                        box.Type == CmdShowMessageBox.MessageBoxType.YesNo
                            ? " <button type=\"submit\" name=\"__wanswer\" value=\"Yes\">Yes</button> <button type=\"submit\" name=\"__wanswer\" value=\"No\">No</button>" : "");
                else if (validation != null)
                    m_validation[KeyOf(validation.ControlID)] = validation.Message;
                else if (command is CmdSetFocus)
                    m_focus.Add(KeyOf(((CmdSetFocus)command).ControlID));
            }
            Applet.Commands.Clear();
            Control host = (Control)Form ?? this;
            host.Controls.AddAt(0, new LiteralControl(top.ToString()));
            if (Header != null) Title = title;
        }
    }
}
