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
    /// named by the button pressed (<c>__wevent</c>). The header, the title and the queued commands are shown
    /// above the form's controls.
    /// </summary>
    public class Page : System.Web.UI.Page
    {
        public string HeaderTitle { get; set; }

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
            foreach (IAppletControl control in AppletControls(this)) control.Attach(Applet);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Request.HttpMethod == "POST")
            {
                foreach (IAppletControl control in AppletControls(this)) control.ReadPost(Applet, Request.Form);
                string handler = Request.Form["__wevent"];
                if (!string.IsNullOrEmpty(handler)) Applet.RaiseEvent(handler);
            }
            else
            {
                Applet.LoadView();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            StringBuilder top = new StringBuilder();
            top.Append("<div class=\"w-header\"><a href=\"Default.aspx\">Start page</a></div>");
            top.AppendFormat("<h1>{0}</h1>", HttpUtility.HtmlEncode(HeaderTitle ?? Applet.TabTitle));
            foreach (CmdShowMessageBox box in Applet.Commands.OfType<CmdShowMessageBox>())
            {
                top.AppendFormat("<div class=\"w-message w-{0}\">{1}</div>", box.Type.ToString().ToLowerInvariant(), HttpUtility.HtmlEncode(box.Text));
            }
            Applet.Commands.Clear();
            Control host = (Control)Form ?? this;
            host.Controls.AddAt(0, new LiteralControl(top.ToString()));
            if (Header != null) Title = HeaderTitle ?? Applet.TabTitle;
        }
    }
}
