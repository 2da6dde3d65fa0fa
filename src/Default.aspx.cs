/*
 * Handles each request in a fixed order. First it applies a posted act-as choice, then it opens
 * the to-do list or applet named in the query string and redirects to it. Otherwise it rebuilds
 * the employee drop-down and the accounts table. Each account row links back to this page with the
 * account key as the argument to one of two adjustment applets. Failure and no-data messages from
 * any step accumulate in litMessage through Show.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.Billing
{
    /// <summary>
    /// The start page: the seeded accounts, the employee to act as (the sign-in stand-in) and links that
    /// open the module's applets (<c>?open=</c> the applet's class name).
    /// </summary>
    public class StartPage : System.Web.UI.Page
    {
        /// <summary>
        /// Show appends to this literal, so one request can display several messages.
        /// </summary>
        protected Literal litMessage;
        protected Literal litAccounts;
        protected DropDownList ddActAs;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ServerApplication app = ServerApplication.Current;
            // Signing in comes first so that anything opened later in the same request runs as the
            // chosen employee.
            if (IsPostBack && Request.Form["actAs"] != null)
            {
                Show(app.SignInAs(ddActAs.SelectedValue));
            }
            string open = Request.QueryString["open"];
            string todo = Request.QueryString["todo"];
            if (todo != null)
            {
                VisualApplet list;
                Result opened = app.OpenHosted(todo, "~/ToDoList.aspx", out list);
                if (list != null)
                {
                    app.Navigation = null;
                    // Redirecting with true ends the response; the return keeps the rest of OnLoad
                    // from running.
                    Response.Redirect(list.Address, true);
                    return;
                }
                Show(opened);
            }
            if (open != null)
            {
                // The applet's InitView gets the arg values: numbers as int, other text as string.
                string[] args = Request.QueryString.GetValues("arg") ?? new string[0];
                int number;
                VisualApplet applet;
                // Each arg value is converted: "42" becomes the int 42 and "abc" stays a string,
                // in the order the arg values were given.
                Result result = app.OpenApplet(open, null, out applet, Array.ConvertAll(args, a => int.TryParse(a, out number) ? (object)number : a));
                if (applet != null)
                {
                    app.Navigation = null;
                    Response.Redirect(applet.Address, true);
                    return;
                }
                // A successful call that produced no applet is replaced by a "Nothing opened."
                // message; a failure is shown as returned.
                Show(result.IsSuccess ? new Result(this, 0L, ResultSeverity.Notification, "Nothing opened.") : result);
            }

            ddActAs.Items.Clear();
            // Rebuilt on every load, post-backs included, after any sign-in, so the selected item
            // reflects the user just chosen.
            foreach (DataRow row in app.Database.Query("SELECT EMPLOYEEID, NAME FROM EMPLOYEE ORDER BY EMPLOYEEID").Rows)
            {
                ListItem item = new ListItem(row["EMPLOYEEID"] + " " + row["NAME"], row["EMPLOYEEID"].ToString());
                item.Selected = app.CurrentUser != null && item.Value == app.CurrentUser.Employee.EmployeeID;
                ddActAs.Items.Add(item);
            }

            StringBuilder html = new StringBuilder("<table class=\"w-grid\"><tr><th>Account</th><th>Name</th><th></th></tr>");
            foreach (DataRow row in app.Database.Query("SELECT ACCOUNTKEY, ACCOUNTNUMBER, NAME FROM ACCOUNT ORDER BY ACCOUNTNUMBER").Rows)
            {
                // Account number and name are HTML-encoded; the key is written as is, and &amp;
                // separates the query values inside the href.
                html.AppendFormat("<tr><td>{0}</td><td>{1}</td><td><a href=\"Default.aspx?open=Welririx.Billing.AdjustAccountMainApplet&amp;arg={2}\">Adjust account</a> " +
                    "<a href=\"Default.aspx?open=Welririx.Billing.AdjustmentPackageApplet&amp;arg={2}\">Adjustment package</a></td></tr>",
                    HttpUtility.HtmlEncode(row["ACCOUNTNUMBER"]), HttpUtility.HtmlEncode(row["NAME"]), row["ACCOUNTKEY"]);
            }
            litAccounts.Text = html.Append("</table>").ToString();
        }

        void Show(Result result)
        {
            // A plain success shows nothing; failures and no-data results are shown HTML-encoded.
            if (!result.IsSuccess || result.IsNoDataFound)
            {
                litMessage.Text += "<div class=\"w-message\">" + HttpUtility.HtmlEncode(result.Message) + "</div>";
            }
        }
    }
}
