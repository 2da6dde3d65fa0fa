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
