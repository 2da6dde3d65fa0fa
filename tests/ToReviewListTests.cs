using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class ToReviewListTests
    {
        const string List = "Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet";

        /// <summary>E100 submits 250 (a supervisor's) and 1000 (a manager's); the seed adds E100's deposit of -300 and E200's of 150.</summary>
        static ServerApplication Submitted()
        {
            ServerApplication clerk = PageDriver.NewSession("E100");
            PendingListTests.SubmitPending(clerk, "CRCOURT", "250");
            PendingListTests.SubmitPending(clerk, "CRCOURT", "1000");
            return clerk;
        }

        static string[] Amounts(ToDoDriver list)
        {
            // This is ordinal string order, not numeric: '-' sorts before digits, so "-1000" <
            // "-250" < "-300" < "150".
            return list.Column("Amount").OrderBy(a => a, System.StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ReviewersSeeTheirBandOwnOrAll()
        {
            ServerApplication clerk = Submitted();

            ToDoDriver supervisor = ToDoDriver.Open(PageDriver.SameSite(clerk, "E200"), List);
            // The supervisor sees the 250 and E100's deposit, but not the 1000 and not E200's own
            // deposit of 150.
            Assert.Equal(new[] { "-250", "-300" }, Amounts(supervisor));
            Assert.Equal("Submitted", supervisor.Column("DisplayStatus_PATR")[0]);

            ToDoDriver manager = ToDoDriver.Open(PageDriver.SameSite(clerk, "E300"), List);
            Assert.Equal(new[] { "-1000" }, Amounts(manager));
            // Load all adds every pending row, including the 150.
            manager.Command("OnClickLoadAllPendingToReviewAdjustment");
            Assert.Equal(new[] { "-1000", "-250", "-300", "150" }, Amounts(manager));

            // E400 gets no rows.
            Assert.Equal(0, ToDoDriver.Open(PageDriver.SameSite(clerk, "E400"), List).Rows.Count);

            clerk.Database.Execute("UPDATE BILLINGSETTING SET VALUE = 'Y' WHERE NAME = 'AdvancedApproval'");
            // With advanced approval on, the supervisor also sees the 1000, but still not their
            // own 150.
            Assert.Equal(new[] { "-1000", "-250", "-300" }, Amounts(ToDoDriver.Open(PageDriver.SameSite(clerk, "E200"), List)));
        }

        [Fact]
        public void TheListKeepsItsSortAfterEachCommand()
        {
            ServerApplication clerk = Submitted();
            // A submission time on the lowest approval key gives the default order asserted below.
            clerk.Database.Execute("UPDATE ADJUSTMENTAPPROVAL SET SUBMISSIONDATETIME = '2026-12-03 10:00:00' WHERE ADJUSTMENTAPPROVALKEY = (SELECT MIN(ADJUSTMENTAPPROVALKEY) FROM ADJUSTMENTAPPROVAL)");
            ToDoDriver manager = ToDoDriver.Open(PageDriver.SameSite(clerk, "E300"), List);
            manager.Command("OnClickLoadAllPendingToReviewAdjustment");
            Assert.Equal(new[] { "-1000", "-250", "150", "-300" }, manager.Column("Amount"));

            // With no rows selected, nothing is approved and the order stays as it was.
            manager.Command("OnClickApprovePendingToReviewAdjustment");
            Assert.Equal(new[] { "-1000", "-250", "150", "-300" }, manager.Column("Amount"));

            // The chosen sort survives Load all; it sorts numerically, unlike Amounts.
            manager.Host.Sort("Amount", true);
            manager.Command("OnClickLoadAllPendingToReviewAdjustment");
            Assert.Equal(new[] { "-1000", "-300", "-250", "150" }, manager.Column("Amount"));
        }

        [Fact]
        public void ApproveAndRejectRecordTheDecision()
        {
            ServerApplication clerk = Submitted();
            ToDoDriver supervisor = ToDoDriver.Open(PageDriver.SameSite(clerk, "E200"), List);

            // With no rows selected, only a message box is shown.
            supervisor.Command("OnClickApprovePendingToReviewAdjustment");
            Assert.Equal("Select the adjustments to approve.", supervisor.Applet.Commands.OfType<CmdShowMessageBox>().Single().Text);

            int account = supervisor.Column("Type").ToList().IndexOf("Account");
            supervisor.Command("OnClickApprovePendingToReviewAdjustment", account);
            // After the approval the list holds only the deposit, so row 0 is the deposit.
            supervisor.Command("OnClickRejectPendingToReviewAdjustment", 0);

            Assert.Equal(0, supervisor.Rows.Count);
            var approved = clerk.Database.Query("SELECT R.STATUS, R.APPROVEDBY, A.STATUS FROM ADJUSTMENTAPPROVAL R JOIN ADJUSTMENT A ON A.ADJUSTMENTKEY = R.ADJUSTMENTKEY WHERE A.AMOUNT = -250").Rows[0];
            // The approval and the adjustment both get status A, and the approver is recorded.
            Assert.Equal(new object[] { "A", "E200", "A" }, approved.ItemArray);
            var rejected = clerk.Database.Query("SELECT R.STATUS, R.REJECTEDBY, A.STATUS FROM DEPOSITADJUSTMENTAPPROVAL R JOIN DEPOSITADJUSTMENT A ON A.ADJUSTMENTKEY = R.ADJUSTMENTKEY WHERE R.ADJUSTMENTAPPROVALKEY = 101").Rows[0];
            Assert.Equal(new object[] { "R", "E200", "R" }, rejected.ItemArray);
        }

        [Fact]
        public void SetPriorityReachesAccountAndDepositRowsOfTheSameNumber()
        {
            ServerApplication clerk = Submitted();
            // The account approval and the deposit approval share the number 1.
            clerk.Database.Execute("UPDATE DEPOSITADJUSTMENTAPPROVAL SET ADJUSTMENTAPPROVALKEY = 1 WHERE ADJUSTMENTAPPROVALKEY = 101");
            ServerApplication reviewer = PageDriver.SameSite(clerk, "E200");
            ToDoDriver supervisor = ToDoDriver.Open(reviewer, List);

            // One command over both rows changes the priority of each.
            supervisor.Command("OnClickSetPriority", 0, 1);
            PageDriver.Follow(reviewer).Post("OnClickSavePriority", "ebPriority", "HIGH");

            Assert.Equal(new[] { "HIGH", "HIGH" }, supervisor.Column("Priority"));
            Assert.Equal("HIGH", clerk.Database.Scalar("SELECT PRIORITYCODE FROM DEPOSITADJUSTMENT WHERE ADJUSTMENTKEY = 101"));
        }

        [Fact]
        public void AnAdjustmentDecidedMeanwhileIsNotChanged()
        {
            ServerApplication clerk = Submitted();
            ToDoDriver supervisor = ToDoDriver.Open(PageDriver.SameSite(clerk, "E200"), List);
            ToDoDriver manager = ToDoDriver.Open(PageDriver.SameSite(clerk, "E300"), List);
            manager.Command("OnClickLoadAllPendingToReviewAdjustment");
            // The manager rejects the 250 while the supervisor's open list still shows it.
            manager.Command("OnClickRejectPendingToReviewAdjustment", manager.Column("Amount").ToList().IndexOf("-250"));

            // The supervisor's stale list still finds the row, but the approval is refused and the
            // status stays R.
            supervisor.Command("OnClickApprovePendingToReviewAdjustment", supervisor.Column("Amount").ToList().IndexOf("-250"));

            Assert.Equal("The adjustment has already been approved or rejected.", supervisor.Applet.Commands.OfType<CmdShowMessageBox>().Single().Text);
            Assert.Equal("R", clerk.Database.Scalar("SELECT STATUS FROM ADJUSTMENT WHERE AMOUNT = -250"));
        }
    }
}
