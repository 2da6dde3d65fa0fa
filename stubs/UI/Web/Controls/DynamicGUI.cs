// Working replacement of the platform framework (stubs/, see README): building controls at run time.
using System;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Adds text templates (optionally bulleted lines) and labels to a group area while the page is built;
    /// labels are joined to the group area's applet, which keeps their text.
    /// </summary>
    public class DynamicGUI
    {
        readonly GroupArea m_root;
        Control m_parent;

        public DynamicGUI(GroupArea root)
        {
            m_root = root;
            m_parent = root;
        }

        public void SetToDefaultParent()
        {
            m_parent = m_root;
        }

        /// <summary>Adds what follows into the control with that id (a text template added before).</summary>
        public void SetParent(string controlID)
        {
            m_parent = m_root.FindControl(controlID) ?? m_root;
        }

        public Result AddTextTemplate(string id, string format, int width, bool bulleted)
        {
            return AddTextTemplate(id, format, width, bulleted, null);
        }

        public Result AddTextTemplate(string id, string format, int width, bool bulleted, string imageUrl)
        {
            m_parent.Controls.Add(new TextTemplate { ID = id, Text = bulleted ? "\u2022 " : "" });
            return Result.Success;
        }

        public Result AddLabel(string id, string text)
        {
            Label label = new Label { ID = id };
            m_parent.Controls.Add(label);
            if (m_root.Applet != null)
            {
                label.Attach(m_root.Applet);
                label.Text = text;
            }
            return Result.Success;
        }

        public Result AddBlankLine()
        {
            m_parent.Controls.Add(new LiteralControl("<br />"));
            return Result.Success;
        }
    }
}

namespace Welririx.UI.Web.Controls
{
    /// <summary>Tabs over one content area: each tab is a button raising its applet handler; the current tab is highlighted.</summary>
    [ParseChildren(true, "Tabs"), PersistChildren(false)]
    public class TabPane : AppletContainer
    {
        readonly System.Collections.Generic.List<TabPage> m_tabs = new System.Collections.Generic.List<TabPage>();

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public System.Collections.Generic.List<TabPage> Tabs { get { return m_tabs; } }

        /// <summary>The id of the UserControlContainer that shows the current tab's user control.</summary>
        public string ContentContainer { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            string current = Applet != null ? Applet.GetControlAttribute(ID, "CurrentTab") as string : null;
            writer.Write("<div class=\"w-tabs\" id=\"{0}\">", ID);
            foreach (TabPage tab in m_tabs)
            {
                writer.Write("<button type=\"button\" class=\"w-tab{3}\" id=\"{0}\" onclick=\"wPost(this, '{1}', '{0}')\">{2}</button> ",
                    tab.ID, tab.Event, System.Web.HttpUtility.HtmlEncode(tab.Text), tab.ID == (current ?? m_tabs[0].ID) ? " w-current" : "");
            }
            writer.Write("</div>");
        }
    }

    /// <summary>A tab of a tab pane.</summary>
    public class TabPage
    {
        public string ID { get; set; }
        public string Text { get; set; }
        public string Event { get; set; }
    }
}
