// Working replacement of the platform framework (stubs/, see README): the server controls of the pages.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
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
        string m_pendingText;
        object m_pendingEnabled;

        protected VisualApplet Applet { get; private set; }

        public string Binding { get; set; }

        public System.Web.UI.WebControls.Unit Width { get; set; }

        /// <summary>Hidden until the applet shows it (its "Visible" attribute).</summary>
        public bool Hidden { get; set; }

        protected virtual bool Required { get { return false; } }

        protected bool Shown
        {
            get
            {
                return Applet != null && (string.IsNullOrEmpty(Binding) || Applet.HasBoundComponent(Binding))
                    && !false.Equals(Applet.GetControlAttribute(ID, "Visible"));
            }
        }

        /// <summary>Whether the control shows; the applet keeps a control hidden until it is shown again.</summary>
        public override bool Visible
        {
            get { return base.Visible; }
            set { if (Applet != null) Applet.SetControlAttribute(ID, "Visible", value); else Hidden = !value; }
        }

        /// <summary>Whether the control is enabled (kept by the applet).</summary>
        public bool Enabled
        {
            get { return Applet == null || !false.Equals(Applet.GetControlAttribute(ID, "enabled")); }
            set { if (Applet != null) Applet.SetControlAttribute(ID, "enabled", value); else m_pendingEnabled = value; }
        }

        /// <summary>The value the control has before anything is posted or set.</summary>
        protected virtual object InitialValue { get { return NullDefault.StringDefault; } }

        /// <summary>Renaming a joined control moves its value to the new id; a renamed control is no longer bound.</summary>
        public override string ID
        {
            get { return base.ID; }
            set
            {
                string old = base.ID;
                base.ID = value;
                if (Applet != null && old != null && old != value)
                {
                    Applet.RenameControl(old, value);
                    Binding = null;
                }
            }
        }

        public virtual void Attach(VisualApplet applet)
        {
            Applet = applet;
            if (Hidden && applet.GetControlAttribute(ID, "Visible") == null) applet.SetControlAttribute(ID, "Visible", false);
            applet.RegisterControl(ID, this, Shown ? Binding : null, Required, InitialValue);
            if (m_pendingText != null) applet.SetDisplayValue(ID, m_pendingText);
            if (m_pendingEnabled != null) applet.SetControlAttribute(ID, "enabled", m_pendingEnabled);
            m_pendingText = null;
            m_pendingEnabled = null;
        }

        public bool IsAttached { get { return Applet != null; } }

        public virtual void ReadPost(VisualApplet applet, NameValueCollection form)
        {
            if (Shown && form[ID] != null) applet.PostValue(ID, form[ID]);
        }

        /// <summary>The text the control shows; setting it changes the display only (a bound component takes what is posted).</summary>
        public string Text
        {
            get { return Applet != null ? VisualApplet.Format(Applet.GetControlValue(ID)) : m_pendingText; }
            set { if (Applet != null) Applet.SetDisplayValue(ID, value); else m_pendingText = value; }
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
        /// <summary>How a value is formatted.</summary>
        public enum TextFormats
        {
            None, Integer, Number, Decimal, Currency, Date, DateTimeCustom, Timestamp
        }

        public string Caption { get; set; }
        public string OnChange { get; set; }
        /// <summary>The handler of the lookup button beside the box; the box is the event's source.</summary>
        public string PopupEvent { get; set; }
        public bool ReadOnly { get; set; }
        public bool IsRequired { get; set; }
        /// <summary>The text the box starts with.</summary>
        public string DefaultText { get; set; }

        protected override bool Required { get { return IsRequired; } }

        protected override object InitialValue { get { return DefaultText ?? NullDefault.StringDefault; } }

        /// <summary>A read-only box shows what the applet sets; nothing the browser posts for it is taken.</summary>
        public override void ReadPost(VisualApplet applet, NameValueCollection form)
        {
            if (!ReadOnly) base.ReadPost(applet, form);
        }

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

    /// <summary>A text set by the applet; with InfoViewer, a link that raises that applet method (the label is the source).</summary>
    public class Label : ValueControl
    {
        public string InfoViewer { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(InfoViewer))
                writer.Write("<span class=\"w-label\" id=\"{0}\">{1}</span>", ID, HttpUtility.HtmlEncode(Text));
            else
                writer.Write("<button type=\"button\" class=\"w-link\" id=\"{0}\" onclick=\"wPost(this, '{2}', '{0}')\">{1}</button>", ID, HttpUtility.HtmlEncode(Text), InfoViewer);
        }
    }

    /// <summary>A comments box (multi-line text), bound to a comments text or set by the applet.</summary>
    public class HTMLComments : ValueControl
    {
        public string Caption { get; set; }
        public bool ReadOnly { get; set; }

        public override void ReadPost(VisualApplet applet, NameValueCollection form)
        {
            if (!ReadOnly) base.ReadPost(applet, form);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Shown) return;
            writer.Write("<div class=\"w-field\"><label for=\"{0}\">{1}</label><br /><textarea id=\"{0}\" name=\"{0}\" rows=\"4\" cols=\"60\"{3}>{2}</textarea></div>",
                ID, HttpUtility.HtmlEncode(Caption ?? ""), HttpUtility.HtmlEncode(Text), ReadOnly ? " readonly=\"readonly\"" : Enabled ? "" : " disabled=\"disabled\"");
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
        /// <summary>The applet handler raised when the user chooses another item.</summary>
        public string OnChange { get; set; }

        public string SelectedValue { get { return Text; } set { Text = value; } }

        protected override object InitialValue { get { return m_items.Count > 0 ? m_items[0].Value : NullDefault.StringDefault; } }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Shown) return;
            writer.Write("<div class=\"w-field\"><label for=\"{0}\">{1}</label> <select id=\"{0}\" name=\"{0}\"{2}>", ID, HttpUtility.HtmlEncode(Caption ?? ""),
                string.IsNullOrEmpty(OnChange) ? "" : " onchange=\"wPost(this, '" + OnChange + "')\"");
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

    /// <summary>The labels of a text template: they become its child controls.</summary>
    public class LabelCollection
    {
        readonly Control m_owner;

        public LabelCollection(Control owner)
        {
            m_owner = owner;
        }

        public void Add(Label label)
        {
            m_owner.Controls.Add(label);
        }
    }

    /// <summary>A fixed text of the markup, followed by the controls inside it (its labels).</summary>
    public class TextTemplate : Control
    {
        readonly System.Web.UI.AttributeCollection m_attributes = new System.Web.UI.AttributeCollection(new StateBag());

        public TextTemplate()
        {
            Labels = new LabelCollection(this);
        }

        public string Text { get; set; }
        public string Template { get; set; }
        public System.Web.UI.WebControls.Unit Width { get; set; }
        public CssStyleCollection Style { get { return m_attributes.CssStyle; } }
        public LabelCollection Labels { get; private set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"w-text\">{0}", HttpUtility.HtmlEncode(Text));
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    /// <summary>Holds a user control (.ascx) loaded from Src, or the one the applet swapped in.</summary>
    public class UserControlContainer : Control
    {
        readonly System.Web.UI.AttributeCollection m_attributes = new System.Web.UI.AttributeCollection(new StateBag());

        public string Src { get; set; }
        public System.Web.UI.WebControls.Unit Height { get; set; }
        public System.Web.UI.WebControls.Unit Width { get; set; }
        public bool FollowsBottomEdge { get; set; }
        public bool FollowsRightEdge { get; set; }
        public bool ResizesToContent { get; set; }
        public CssStyleCollection Style { get { return m_attributes.CssStyle; } }

        /// <summary>
        /// Fills the container: as it was last shown when the applet keeps its shape (a view swapped in
        /// and built on), else the user control the applet swapped in, else Src.
        /// </summary>
        public void Load(VisualApplet applet)
        {
            if (Controls.Count > 0) return;
            ControlShape shape = applet != null ? applet.GetStateValue(ControlShape.StateKey + ID) as ControlShape : null;
            if (shape != null)
            {
                foreach (ControlShape child in shape.Children) Controls.Add(child.Build());
                return;
            }
            string swapped = applet != null ? applet.GetControlValue(ID) as string : null;
            string url = string.IsNullOrEmpty(swapped) ? Src : swapped;
            if (!string.IsNullOrEmpty(url)) Controls.Add(Page.LoadControl(url));
        }
    }

    /// <summary>A button on its own, raising the applet handler named by Event; the applet can disable it.</summary>
    public class Button : AppletContainer
    {
        public string Text { get; set; }
        public string Event { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<button type=\"submit\" name=\"__wbutton\" value=\"{0}\"{2}>{1}</button> ", HttpUtility.HtmlAttributeEncode(Event),
                HttpUtility.HtmlEncode(Text), true.Equals(Applet.GetControlAttribute(ID, "disabled")) ? " disabled=\"disabled\"" : "");
        }
    }

    /// <summary>A button of a navigation bar: it raises the applet handler named by Event; the applet can disable it by its ID.</summary>
    public class NavButton
    {
        public string ID { get; set; }
        public string Text { get; set; }
        public string Event { get; set; }
    }

    /// <summary>A control known to the applet only so that it can be found and shown or hidden.</summary>
    public abstract class AppletContainer : Control, IAppletControl
    {
        public VisualApplet Applet { get; private set; }

        public bool IsAttached { get { return Applet != null; } }

        public virtual void Attach(VisualApplet applet)
        {
            Applet = applet;
            applet.RegisterControl(ID, this, null, false, null);
        }

        public void ReadPost(VisualApplet applet, NameValueCollection form)
        {
        }

        protected bool Hidden { get { return Applet != null && false.Equals(Applet.GetControlAttribute(ID, "Visible")); } }
    }

    /// <summary>A row of buttons, each posting the page and raising its handler.</summary>
    [ParseChildren(true, "Buttons"), PersistChildren(false)]
    public class NavigationBar : AppletContainer
    {
        readonly List<NavButton> m_buttons = new List<NavButton>();

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public List<NavButton> Buttons { get { return m_buttons; } }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"w-navbar\">");
            foreach (NavButton button in m_buttons)
            {
                bool disabled = Applet != null && (button.ID != null && true.Equals(Applet.GetControlAttribute(button.ID, "disabled")) || Applet.Blocks(button.Event));
                writer.Write("<button type=\"submit\" name=\"__wbutton\" value=\"{0}\"{2}>{1}</button> ",
                    HttpUtility.HtmlAttributeEncode(button.Event), HttpUtility.HtmlEncode(button.Text), disabled ? " disabled=\"disabled\"" : "");
            }
            writer.Write("</div>");
        }
    }

    /// <summary>A titled box around other controls.</summary>
    public class GroupArea : AppletContainer
    {
        readonly System.Web.UI.AttributeCollection m_attributes = new System.Web.UI.AttributeCollection(new StateBag());

        public string Caption { get; set; }
        public string Title { get { return Caption; } set { Caption = value; } }
        public string IconUrl { get; set; }
        public bool FollowsBottomEdge { get; set; }
        public bool Expands { get; set; }
        public System.Web.UI.WebControls.Unit Height { get; set; }
        public CssStyleCollection Style { get { return m_attributes.CssStyle; } }

        protected override void Render(HtmlTextWriter writer)
        {
            if (Hidden) return;
            writer.Write("<fieldset class=\"w-group\"><legend>{0}</legend>", HttpUtility.HtmlEncode(Caption));
            RenderChildren(writer);
            writer.Write("</fieldset>");
        }
    }

    /// <summary>
    /// A grid bound to a component of the applet (Component: its CompList id), or showing the data added to
    /// it. With Editable, the editable columns are input boxes; AllowAdd shows a blank row to add,
    /// AllowDelete a mark to delete each row. A grid of query pages shows page buttons, sortable headers and
    /// zoom links (posted as __wpage, __wsort and __wzoom = row:column).
    /// </summary>
    [ParseChildren(true, "Columns"), PersistChildren(false)]
    public class Grid : Control, IAppletControl
    {
        readonly List<GridColumn> m_columns = new List<GridColumn>();
        GridState m_state;
        DataTable m_data;

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public List<GridColumn> Columns { get { return m_columns; } }

        public string Component { get; set; }
        /// <summary>Rows can be chosen: Single (radio buttons) or Multiple (check boxes).</summary>
        public string Selection { get; set; }
        public bool MultiSelect { get { return Selection == "Multiple"; } set { Selection = value ? "Multiple" : "Single"; } }
        /// <summary>The id of the column holding each row's key.</summary>
        public string KeyColumn { get; set; }
        public bool Editable { get; set; }
        public bool AllowAdd { get; set; }
        public bool AllowDelete { get; set; }
        /// <summary>The column the rows are first sorted by.</summary>
        public string SortColumn { get; set; }
        public bool SortAscending { get; set; }
        /// <summary>The applet handler raised when the user changes a cell.</summary>
        public string OnRowChange { get; set; }
        /// <summary>The applet handler raised after the changes of the rows are handled.</summary>
        public string OnChangeComplete { get; set; }

        public GridState State { get { return m_state; } }

        /// <summary>Shows the rows of the table instead of a bound component's.</summary>
        public Result AddData(DataTable data)
        {
            m_data = data;
            return m_state != null ? m_state.AddData(data) : Result.Success;
        }

        public void Attach(VisualApplet applet)
        {
            m_state = applet.RegisterGrid(ID, Component, KeyColumn, m_columns);
            if (!string.IsNullOrEmpty(OnRowChange) && !string.IsNullOrEmpty(OnChangeComplete)) applet.RegisterFollowUp(OnRowChange, OnChangeComplete);
            if (m_state.Selection == null) m_state.Selection = Selection;
            if (m_state.SortColumn == null)
            {
                m_state.SortColumn = SortColumn;
                m_state.SortAscending = SortAscending;
            }
            if (m_data != null) m_state.AddData(m_data);
        }

        /// <summary>The posted rows; a cell's lookup button (source "grid!column!row") makes its row the editor's and its text a value.</summary>
        public void ReadPost(VisualApplet applet, NameValueCollection form)
        {
            m_state.ReadPost(form);
            string source = applet.EventSource;
            if (source != null && source.StartsWith(ID + "!"))
            {
                string[] parts = source.Split('!');
                int row;
                GridColumn column = m_state.Columns[parts[1]];
                if (column != null && parts.Length > 2 && int.TryParse(parts[2], out row) && m_state.Data != null && row < m_state.Data.Count)
                {
                    m_state.EditorRow = row;
                    applet.PostValue(source, form[m_state.FieldName("r", row, column)] ?? "");
                }
            }
        }

        static string Text(object value)
        {
            return value is DBNull || value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            bool paged = m_state.Data != null && m_state.Data.Table is Welririx.Core.Data.Paging.DataTablePager;
            writer.Write("<table class=\"w-grid\" id=\"{0}\"><tr>", ID);
            if (m_state.Selection != null) writer.Write("<th></th>");
            foreach (GridColumn column in m_state.Columns)
            {
                if (column.Hidden) continue;
                string header = HttpUtility.HtmlEncode(column.Header ?? column.ID);
                writer.Write(paged && column.SortMethod != GridColumnSortMethod.None
                    ? "<th title=\"{1}\"><button type=\"submit\" class=\"w-link\" name=\"__wsort\" value=\"{2}\">{0}</button></th>" : "<th title=\"{1}\">{0}</th>",
                    header, HttpUtility.HtmlAttributeEncode(column.ToolTip ?? ""), HttpUtility.HtmlAttributeEncode(column.ID));
            }
            if (AllowDelete) writer.Write("<th>Delete</th>");
            writer.Write("</tr>");
            for (int r = 0; m_state.Data != null && r < m_state.Data.Count; r++)
            {
                writer.Write("<tr>");
                if (m_state.Selection != null)
                    writer.Write("<td><input type=\"{0}\" name=\"{1}$sel\" value=\"{2}\" /></td>", m_state.Selection == "Single" ? "radio" : "checkbox", ID, r);
                foreach (GridColumn column in m_state.Columns)
                {
                    if (column.Hidden) continue;
                    object value = m_state.Data.Table.Columns.Contains(column.Field) ? m_state.Data[r][column.Field] : null;
                    string shown = column.ShowAsHTML ? column.Display(value) : HttpUtility.HtmlEncode(column.Display(value));
                    if (Editable && column.Editable && column.ID != m_state.KeyColumn)
                        writer.Write("<td><input name=\"{0}\" value=\"{1}\"{2} />{3}</td>", m_state.FieldName("r", r, column), HttpUtility.HtmlAttributeEncode(Text(value)),
                            string.IsNullOrEmpty(OnRowChange) ? "" : " onchange=\"wPost(this, '" + OnRowChange + "', '" + ID + "')\"",
                            string.IsNullOrEmpty(column.LookupEvent) ? "" : " <button type=\"button\" onclick=\"wPost(this, '" + column.LookupEvent + "', '" + ID + "!" + column.ID + "!" + r + "')\">...</button>");
                    else if (column.Zoomable && shown.Length > 0)
                        writer.Write("<td><button type=\"submit\" class=\"w-link\" name=\"__wzoom\" value=\"{0}:{1}\">{2}</button></td>", r, HttpUtility.HtmlAttributeEncode(column.ID), shown);
                    else
                        writer.Write("<td>{0}</td>", shown);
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
            // The applet sets a cell's message on "grid!column".
            foreach (GridColumn column in m_state.Columns)
            {
                string message = Page is Page ? ((Page)Page).ValidationMessageOf(ID + "!" + column.ID) : null;
                if (message != null) writer.Write("<div class=\"w-invalid\">{0}</div>", HttpUtility.HtmlEncode(message));
            }
            if (paged)
            {
                Welririx.Core.Data.Paging.DataTablePager pager = (Welririx.Core.Data.Paging.DataTablePager)m_state.Data.Table;
                writer.Write("<div class=\"w-pager\">Page {0} of {1} ({2} rows) ", pager.PageIndex + 1, pager.PageCount, pager.TotalCount);
                if (pager.PageIndex > 0) writer.Write("<button type=\"submit\" name=\"__wpage\" value=\"{0}\">Previous</button> ", pager.PageIndex - 1);
                if (pager.PageIndex + 1 < pager.PageCount) writer.Write("<button type=\"submit\" name=\"__wpage\" value=\"{0}\">Next</button>", pager.PageIndex + 1);
                writer.Write("</div>");
            }
        }
    }
}
