// Working replacement of the platform framework (stubs/, see README): the commands an applet queues for
// its page, rendered after each request.
using System;

namespace Welririx.UI.Web.Controls
{
    /// <summary>Something the page shows or does after the applet's work.</summary>
    public abstract class PageCommand
    {
    }

    /// <summary>Shows a message to the user.</summary>
    public class CmdShowMessageBox : PageCommand
    {
        public enum MessageBoxType
        {
            Information,
            Error,
            YesNo
        }

        public enum MessageBoxButton
        {
            OK,
            Yes,
            No,
            YesNo
        }

        public CmdShowMessageBox(string text) : this(text, MessageBoxType.Information) { }

        public CmdShowMessageBox(string text, MessageBoxType type)
        {
            Text = text;
            Type = type;
        }

        public string Text { get; private set; }
        public MessageBoxType Type { get; private set; }
    }
}

namespace Welririx.UI.Web.Controls
{
    /// <summary>Puts the cursor in a control.</summary>
    public class CmdSetFocus : PageCommand
    {
        public CmdSetFocus(string controlID)
        {
            ControlID = controlID;
        }

        public string ControlID { get; private set; }
    }

    /// <summary>Shows a validation message at a control.</summary>
    public class CmdSetValidationMsg : PageCommand
    {
        public CmdSetValidationMsg(string controlID, string message)
        {
            ControlID = controlID;
            Message = message;
        }

        public string ControlID { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>Sets a control's value.</summary>
    public class CmdSetControlValue : PageCommand
    {
        public CmdSetControlValue(string controlID, object value)
        {
            ControlID = controlID;
            Value = value;
        }

        public string ControlID { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>Sets an attribute of a control ("enabled", "Visible").</summary>
    public class CmdSetControlAttribute : PageCommand
    {
        public CmdSetControlAttribute(string controlID, string attribute, object value)
        {
            ControlID = controlID;
            Attribute = attribute;
            Value = value;
        }

        public string ControlID { get; private set; }
        public string Attribute { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>Disables or enables a button of a navigation bar.</summary>
    public class CmdSetInternalButtonDisabled : PageCommand
    {
        public CmdSetInternalButtonDisabled(string buttonID, bool disabled)
        {
            ButtonID = buttonID;
            Disabled = disabled;
        }

        public string ButtonID { get; private set; }
        public bool Disabled { get; private set; }
    }

    /// <summary>With true, locks the page after its work is done: an info viewer steps no more until it closes.</summary>
    public class CmdSetPageState : PageCommand
    {
        public CmdSetPageState(bool changed)
        {
            Changed = changed;
        }

        public bool Changed { get; private set; }
    }

    /// <summary>Makes a tab page of a tab pane the current one.</summary>
    public class CmdSetCurrentTab : PageCommand
    {
        public CmdSetCurrentTab(string tabPaneID, string tabPageID)
        {
            TabPaneID = tabPaneID;
            TabPageID = tabPageID;
        }

        public string TabPaneID { get; private set; }
        public string TabPageID { get; private set; }
    }

    /// <summary>Hides (or shows) a column of a grid.</summary>
    public class CmdChangeGridColumnVisibility : PageCommand
    {
        public CmdChangeGridColumnVisibility(string gridID, string columnID, bool hidden)
        {
            GridID = gridID;
            ColumnID = columnID;
            Hidden = hidden;
        }

        public string GridID { get; private set; }
        public string ColumnID { get; private set; }
        public bool Hidden { get; private set; }
    }
}
