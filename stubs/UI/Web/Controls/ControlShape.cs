// Working replacement of the platform framework (stubs/, see README): keeping the controls an applet built
// at run time (in a container it swapped a view into) from one request to the next.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// The shape of a control tree: each control's class, id and simple settings, and its children. Values
    /// the applet keeps (a label's or a box's text) are not part of it.
    /// </summary>
    public class ControlShape
    {
        public const string StateKey = "ControlShape:";

        Type m_type;
        string m_id;
        string m_literal;
        readonly Dictionary<PropertyInfo, object> m_settings = new Dictionary<PropertyInfo, object>();

        public List<ControlShape> Children { get; private set; }

        static bool Simple(Type type)
        {
            return type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(System.Web.UI.WebControls.Unit);
        }

        public static ControlShape Capture(Control control)
        {
            ControlShape shape = new ControlShape { Children = new List<ControlShape>() };
            if (control is LiteralControl)
            {
                shape.m_type = typeof(LiteralControl);
                shape.m_literal = ((LiteralControl)control).Text;
                return shape;
            }
            bool ours = control.GetType().Namespace == typeof(ControlShape).Namespace;
            // Other controls (a loaded user control) come back as a plain naming container without their own id.
            shape.m_type = ours ? control.GetType() : typeof(Container);
            shape.m_id = ours ? control.ID : null;
            for (Type level = control.GetType(); ours && level.Namespace == typeof(ControlShape).Namespace; level = level.BaseType)
            {
                foreach (PropertyInfo p in level.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (p.CanRead && p.CanWrite && Simple(p.PropertyType) && p.Name != "ID" && !(control is ValueControl && p.Name == "Text") && p.Name != "Enabled")
                        shape.m_settings[p] = p.GetValue(control, null);
                }
            }
            foreach (Control child in control.Controls) shape.Children.Add(Capture(child));
            return shape;
        }

        /// <summary>Holds what a user control held, keeping its ids apart from those of the page.</summary>
        class Container : Control, INamingContainer
        {
        }

        public Control Build()
        {
            if (m_type == typeof(LiteralControl)) return new LiteralControl(m_literal);
            Control control = (Control)Activator.CreateInstance(m_type);
            control.ID = m_id;
            foreach (KeyValuePair<PropertyInfo, object> setting in m_settings) setting.Key.SetValue(control, setting.Value, null);
            foreach (ControlShape child in Children) control.Controls.Add(child.Build());
            return control;
        }
    }
}
