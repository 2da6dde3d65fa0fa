using System.Linq;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class PendingListTests
    {
        const string List = "Welririx.Billing.ApproveRejectPendingAdjustmentsListApplet";

        /// <summary>Submits an account adjustment of the amount for approval, through the adjust-account and approval windows.</summary>
        public static void SubmitPending(ServerApplication app, string type, string amount)
        {
            PageDriver page = AdjustAccountTests.OpenMain(app);
            AdjustAccountTests.Fill(page, "RES", type, amount);
            page.Post("OnAdjustAccountClick");
            // The approval window opens after the adjustment. Its comments read "check " plus the
            // amount, which the viewer tests expect.
            PageDriver.Follow(app).Post("OnAdjustmentApprovalSubmitClick", "HTMLComments", "check " + amount);
            // Follows the return to the main window.
            PageDriver.Follow(app);
        }

        [Fact]
        public void ShowsTheEmployeesPendingRequestsFilteredByPreferences()
        {
            ServerApplication app = PageDriver.NewSession("E100");
            SubmitPending(app, "CRSVC", "300");
            ToDoDriver list = ToDoDriver.Open(app, List);

            // Besides the new account row, the list shows the seeded deposit of -300.
            Assert.Equal(new[] { "Account", "Deposit" }, list.Column("Type"));
            Assert.Equal(new[] { "300", "-300" }, list.Column("Amount"));
            Assert.DoesNotContain(list.Host.State.Columns, c => c.ID == "BillingCycle");

            // Preferences are read when the list opens, so it is reopened after each change.
            app.Database.Execute("INSERT INTO EMPLOYEEPREFERENCE (EMPLOYEEKEY, NAME, VALUE) VALUES (1, 'MyWelririxAdjSubPriority', 'NORMAL')");
            list = ToDoDriver.Open(app, List);
            // The NORMAL priority keeps only the seeded deposit approval, D_101.
            Assert.Equal(new[] { "D_101" }, list.Column("PendingAdjustmentApprovalKey"));

            // Renaming the row turns the priority filter into a type filter; the lowercase code
            // still matches CRSVC.
            app.Database.Execute("UPDATE EMPLOYEEPREFERENCE SET NAME = 'MyWelririxAdjSubAdjustmentType', VALUE = 'crsvc'");
            list = ToDoDriver.Open(app, List);
            Assert.Equal(new[] { "Account" }, list.Column("Type"));
        }

        [Fact]
        public void CancelTakesTheSelectedRequestsOutOfTheFlow()
        {
            ServerApplication app = PageDriver.NewSession("E100");
            SubmitPending(app, "CRCOURT", "250");
            ToDoDriver list = ToDoDriver.Open(app, List);

            // With no rows selected, only a message box is shown and nothing is cancelled.
            list.Command("OnClickCancelPendingAdjustment");
            Assert.Equal("Select the adjustments to cancel.", list.Applet.Commands.OfType<Welririx.UI.Web.Controls.CmdShowMessageBox>().Single().Text);

            // One command cancels both the account row and the deposit row; both tables then hold
            // status C.
            list.Command("OnClickCancelPendingAdjustment", 0, 1);
            Assert.Equal(0, list.Rows.Count);
            Assert.Equal("C", app.Database.Scalar("SELECT STATUS FROM ADJUSTMENT"));
            Assert.Equal("C", app.Database.Scalar("SELECT STATUS FROM DEPOSITADJUSTMENTAPPROVAL WHERE ADJUSTMENTAPPROVALKEY = 101"));
        }

        [Fact]
        public void SetPriorityAppliesTheCodeTypedInThePopup()
        {
            ServerApplication app = PageDriver.NewSession("E100");
            SubmitPending(app, "CRCOURT", "250");
            // The account approval and the deposit approval share the number 1.
            app.Database.Execute("UPDATE DEPOSITADJUSTMENTAPPROVAL SET ADJUSTMENTAPPROVALKEY = 1 WHERE ADJUSTMENTAPPROVALKEY = 101");
            ToDoDriver list = ToDoDriver.Open(app, List);

            list.Command("OnClickSetPriority", 0, 1);
            PageDriver popup = PageDriver.Follow(app);
            popup.Post("OnClickSavePriority", "ebPriority", "LOW");

            Assert.Equal(new[] { "LOW", "LOW" }, list.Column("Priority"));
            Assert.Equal("LOW", app.Database.Scalar("SELECT PRIORITYCODE FROM DEPOSITADJUSTMENT WHERE ADJUSTMENTKEY = 101"));

            // A row whose approval is gone meanwhile is skipped; the rows after it still get the priority.
            list.Command("OnClickSetPriority", 0, 1);
            app.Database.Execute("DELETE FROM ADJUSTMENTAPPROVAL");
            PageDriver.Follow(app).Post("OnClickSavePriority", "ebPriority", "HIGH");
            Assert.Equal("HIGH", app.Database.Scalar("SELECT PRIORITYCODE FROM DEPOSITADJUSTMENT WHERE ADJUSTMENTKEY = 101"));
        }

        [Fact]
        public void ZoomsOpenTheViewersOfTheRow()
        {
            ServerApplication app = PageDriver.NewSession("E100");
            ToDoDriver list = ToDoDriver.Open(app, List);

            // No submission has been made in this session, so row 0 is the seeded deposit.
            list.Host.Zoom(0, "Amount");
            PageDriver viewer = PageDriver.Follow(app);
            Assert.Equal("Welririx.Billing.DepositAdjustmentInfoviewerApplet", viewer.Applet.GetType().FullName);
            Assert.Equal("1000-03", viewer.Text("ebAccount"));
            Assert.Equal("PendingApproval", viewer.Text("ebStatus"));

            // Zooming on the account number opens a viewer showing the customer's name.
            list.Host.Zoom(0, "AccountNumber");
            Assert.Equal("Okafor, Daniel", PageDriver.Follow(app).Text("ebName"));
        }
    }
}
