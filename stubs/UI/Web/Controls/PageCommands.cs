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
            Error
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
}
