// Working replacement of the platform framework (stubs/, see README): the server controls of the pages.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>A control that the page joins to its applet.</summary>
    public interface IAppletControl
    {
        /// <summary>Registers the control with the applet, before the first load.</summary>
        void Attach(VisualApplet applet);
        /// <summary>Hands the posted value to the applet, before the handler runs.</summary>
        void ReadPost(VisualApplet applet, NameValueCollection form);
    }

    /// <summary>A button of a navigation bar: it raises the applet handler named by Event.</summary>
    public class NavButton
    {
        public string Text { get; set; }
        public string Event { get; set; }
    }

    /// <summary>A row of buttons, each posting the page and raising its handler.</summary>
    [ParseChildren(true, "Buttons"), PersistChildren(false)]
    public class NavigationBar : Control
    {
        readonly List<NavButton> m_buttons = new List<NavButton>();

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public List<NavButton> Buttons { get { return m_buttons; } }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"w-navbar\">");
            foreach (NavButton button in m_buttons)
            {
                writer.Write("<button type=\"submit\" name=\"__wevent\" value=\"{0}\">{1}</button> ",
                    HttpUtility.HtmlAttributeEncode(button.Event), HttpUtility.HtmlEncode(button.Text));
            }
            writer.Write("</div>");
        }
    }

    /// <summary>A titled box around other controls.</summary>
    public class GroupArea : Control
    {
        public string Caption { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<fieldset class=\"w-group\"><legend>{0}</legend>", HttpUtility.HtmlEncode(Caption));
            RenderChildren(writer);
            writer.Write("</fieldset>");
        }
    }

    /// <summary>
    /// A grid bound to a component of the applet (Component: its CompList id). With Editable, the editable
    /// columns are input boxes; AllowAdd shows a blank row to add, AllowDelete a mark to delete each row.
    /// </summary>
    [ParseChildren(true, "Columns"), PersistChildren(false)]
    public class Grid : Control, IAppletControl
    {
        readonly List<GridColumn> m_columns = new List<GridColumn>();
        GridState m_state;

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public List<GridColumn> Columns { get { return m_columns; } }

        public string Component { get; set; }
        /// <summary>The id of the column holding each row's key.</summary>
        public string KeyColumn { get; set; }
        public bool Editable { get; set; }
        public bool AllowAdd { get; set; }
        public bool AllowDelete { get; set; }

        public void Attach(VisualApplet applet)
        {
            m_state = applet.RegisterGrid(ID, Component, KeyColumn, m_columns);
        }

        public void ReadPost(VisualApplet applet, NameValueCollection form)
        {
            m_state.ReadPost(form);
        }

        static string Text(object value)
        {
            return value is DBNull || value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<table class=\"w-grid\" id=\"{0}\"><tr>", ID);
            foreach (GridColumn column in m_state.Columns)
            {
                if (!column.Hidden) writer.Write("<th>{0}</th>", HttpUtility.HtmlEncode(column.Header ?? column.ID));
            }
            if (AllowDelete) writer.Write("<th>Delete</th>");
            writer.Write("</tr>");
            for (int r = 0; m_state.Data != null && r < m_state.Data.Count; r++)
            {
                writer.Write("<tr>");
                foreach (GridColumn column in m_state.Columns)
                {
                    if (column.Hidden) continue;
                    object value = m_state.Data.Table.Columns.Contains(column.Field) ? m_state.Data[r][column.Field] : null;
                    if (Editable && column.Editable && column.ID != m_state.KeyColumn)
                        writer.Write("<td><input name=\"{0}\" value=\"{1}\" /></td>", m_state.FieldName("r", r, column), HttpUtility.HtmlAttributeEncode(Text(value)));
                    else
                        writer.Write("<td>{0}</td>", HttpUtility.HtmlEncode(Text(value)));
                }
                if (AllowDelete) writer.Write("<td><input type=\"checkbox\" name=\"{0}\" /></td>", m_state.FieldName("d", r, null));
                writer.Write("</tr>");
            }
            if (AllowAdd)
            {
                writer.Write("<tr class=\"w-newrow\">");
                foreach (GridColumn column in m_state.Columns)
                {
                    if (column.Hidden) continue;
                    writer.Write(column.Editable && column.ID != m_state.KeyColumn ? "<td><input name=\"" + m_state.FieldName("n", 0, column) + "\" /></td>" : "<td></td>");
                }
                if (AllowDelete) writer.Write("<td></td>");
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }
    }
}
