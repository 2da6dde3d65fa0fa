// Working replacement of the platform framework (stubs/, see README): the page that hosts any to-do list applet.
using System;
using System.Linq;
using System.Web.UI;

namespace Welririx.UI.Web.Controls
{
    /// <summary>Shows a to-do list applet's grid with its action commands; clicking a header again reverses the sort.</summary>
    public class ToDoListPage : Page
    {
        ToDoListHost m_host;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Applet == null) return;
            HeaderTitle = "To-do list";
            m_host = new ToDoListHost(Applet);
            Applet.Show(m_host.Start());
            NavigationBar commands = new NavigationBar();
            foreach (MenuCommand command in m_host.Commands) commands.Buttons.Add(new NavButton { Text = command.Caption, Event = command.Method });
            Form.Controls.Add(m_host.Grid);
            Form.Controls.Add(commands);
        }

        protected override void HandlePost()
        {
            string zoom = Request.Form["__wzoom"];
            string page = Request.Form["__wpage"];
            string sort = Request.Form["__wsort"];
            string command = Request.Form["__wbutton"];
            if (zoom != null)
            {
                m_host.Zoom(int.Parse(zoom.Substring(0, zoom.IndexOf(':'))), zoom.Substring(zoom.IndexOf(':') + 1));
            }
            else if (page != null)
            {
                m_host.GoToPage(int.Parse(page));
            }
            else if (sort != null)
            {
                m_host.Sort(sort, !(sort == m_host.State.SortColumn && m_host.State.SortAscending));
            }
            else if (!string.IsNullOrEmpty(command) && m_host.Commands.Any(c => c.Method == command))
            {
                m_host.Command(command);
            }
        }
    }
}

namespace Welririx.UI.Web.Controls
{
    /// <summary>The page of an info viewer.</summary>
    public class InfoViewerPage : Page
    {
    }
}
