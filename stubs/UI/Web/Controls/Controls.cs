// Working replacement of the platform framework (stubs/, see README): the server controls of the pages.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using Welririx.Core;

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

    /// <summary>
    /// A control that shows a value of its applet: the applet keeps the value between requests, the control
    /// renders it. Binding names a component path; a bound control whose component the applet lacks is
    /// left out of the page.
    /// </summary>
    public abstract class ValueControl : Control, IAppletControl
    {
        protected VisualApplet Applet { get; private set; }

        public string Binding { get; set; }

        protected virtual bool Required { get { return false; } }

        protected bool Shown { get { return Applet != null && (string.IsNullOrEmpty(Binding) || Applet.HasBoundComponent(Binding)); } }

        /// <summary>The value the control has before anything is posted or set.</summary>
        protected virtual object InitialValue { get { return NullDefault.StringDefault; } }

        public virtual void Attach(VisualApplet applet)
        {
            Applet = applet;
            if (Shown) applet.RegisterControl(ID, this, Binding, Required, InitialValue);
        }

        public virtual void ReadPost(VisualApplet applet, NameValueCollection form)
        {
            if (Shown && form[ID] != null) applet.PostValue(ID, form[ID]);
        }

        /// <summary>The control's value as text.</summary>
        public string Text
        {
            get { return Applet != null ? VisualApplet.Format(Applet.GetControlValue(ID)) : null; }
            set { if (Applet != null) Applet.SetControlValue(ID, value); }
        }

        protected string ValidationMessage
        {
            get { Page page = base.Page as Page; return page != null ? page.ValidationMessageOf(ID) : null; }
        }

        protected void RenderValidation(HtmlTextWriter writer)
        {
            if (ValidationMessage != null) writer.Write(" <span class=\"w-invalid\">{0}</span>", HttpUtility.HtmlEncode(ValidationMessage));
        }
    }

    /// <summary>A labelled text box. OnChange names the applet handler raised when the user changes it.</summary>
    public class EditBox : ValueControl
    {
        public string Caption { get; set; }
        public string OnChange { get; set; }
        /// <summary>The handler of the lookup button beside the box; the box is the event's source.</summary>
        public string PopupEvent { get; set; }
        public bool ReadOnly { get; set; }
        public bool IsRequired { get; set; }

        protected override bool Required { get { return IsRequired; } }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Shown) return;
            writer.Write("<div class=\"w-field\"><label for=\"{0}\">{1}</label> <input id=\"{0}\" name=\"{0}\" value=\"{2}\"{3}{4}{5} />",
                ID, HttpUtility.HtmlEncode(Caption ?? ""), HttpUtility.HtmlAttributeEncode(Text),
                ReadOnly ? " readonly=\"readonly\"" : "",
                string.IsNullOrEmpty(OnChange) ? "" : " onchange=\"wPost(this, '" + OnChange + "')\"",
                ((Page)Page).HasFocus(ID) ? " autofocus=\"autofocus\"" : "");
            if (!string.IsNullOrEmpty(PopupEvent))
                writer.Write(" <button type=\"button\" onclick=\"wPost(this, '{0}', '{1}')\">...</button>", PopupEvent, ID);
            RenderValidation(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>A text set by the applet.</summary>
    public class Label : ValueControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<p class=\"w-label\" id=\"{0}\">{1}</p>", ID, HttpUtility.HtmlEncode(Text));
        }
    }

    /// <summary>A comments box (multi-line text) bound to a comments text.</summary>
    public class HTMLComments : ValueControl
    {
        public string Caption { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Shown) return;
            writer.Write("<div class=\"w-field\"><label for=\"{0}\">{1}</label><br /><textarea id=\"{0}\" name=\"{0}\" rows=\"4\" cols=\"60\">{2}</textarea></div>",
                ID, HttpUtility.HtmlEncode(Caption ?? ""), HttpUtility.HtmlEncode(Text));
        }
    }

    /// <summary>A check box; its value is a bool.</summary>
    public class CheckBox : ValueControl
    {
        public string Caption { get; set; }
        public bool Checked { get; set; }

        protected override object InitialValue { get { return Checked; } }

        public override void ReadPost(VisualApplet applet, NameValueCollection form)
        {
            if (Shown) applet.PostValue(ID, form[ID] != null);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"w-field\"><label><input type=\"checkbox\" name=\"{0}\"{1} /> {2}</label></div>",
                ID, Applet.GetControlValue(ID) is bool && (bool)Applet.GetControlValue(ID) ? " checked=\"checked\"" : "", HttpUtility.HtmlEncode(Caption ?? ""));
        }
    }

    /// <summary>An entry of a drop-down box.</summary>
    public class DropDownItem
    {
        public string ID { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A drop-down list; its value is the chosen item's value (the first item's at first).</summary>
    [ParseChildren(true, "Items"), PersistChildren(false)]
    public class DropDownBox : ValueControl
    {
        readonly List<DropDownItem> m_items = new List<DropDownItem>();

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public List<DropDownItem> Items { get { return m_items; } }

        public string Caption { get; set; }

        protected override object InitialValue { get { return m_items.Count > 0 ? m_items[0].Value : NullDefault.StringDefault; } }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"w-field\"><label for=\"{0}\">{1}</label> <select id=\"{0}\" name=\"{0}\">", ID, HttpUtility.HtmlEncode(Caption ?? ""));
            foreach (DropDownItem item in m_items)
            {
                writer.Write("<option value=\"{0}\"{1}>{2}</option>", HttpUtility.HtmlAttributeEncode(item.Value),
                    item.Value == Text ? " selected=\"selected\"" : "", HttpUtility.HtmlEncode(item.Text ?? item.Value));
            }
            writer.Write("</select></div>");
        }
    }

    /// <summary>The layout around a search window's criteria and results.</summary>
    public class SearchGridLayout : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"w-search\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>A fixed text of the markup.</summary>
    public class TextTemplate : Control
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"w-text\">{0}</div>", HttpUtility.HtmlEncode(Text));
        }
    }

    /// <summary>Holds a user control (.ascx) loaded from Src.</summary>
    public class UserControlContainer : Control
    {
        public string Src { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!string.IsNullOrEmpty(Src)) Controls.Add(Page.LoadControl(Src));
        }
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
                writer.Write("<button type=\"submit\" name=\"__wbutton\" value=\"{0}\">{1}</button> ",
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
        /// <summary>Rows can be chosen: Single (radio buttons) or Multiple (check boxes).</summary>
        public string Selection { get; set; }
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
            if (Selection != null) writer.Write("<th></th>");
            foreach (GridColumn column in m_state.Columns)
            {
                if (!column.Hidden) writer.Write("<th>{0}</th>", HttpUtility.HtmlEncode(column.Header ?? column.ID));
            }
            if (AllowDelete) writer.Write("<th>Delete</th>");
            writer.Write("</tr>");
            for (int r = 0; m_state.Data != null && r < m_state.Data.Count; r++)
            {
                writer.Write("<tr>");
                if (Selection != null)
                    writer.Write("<td><input type=\"{0}\" name=\"{1}$sel\" value=\"{2}\" /></td>", Selection == "Single" ? "radio" : "checkbox", ID, r);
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
