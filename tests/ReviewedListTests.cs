using System.Linq;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class ReviewedListTests
    {
        const string List = "Welririx.Billing.ApproveRejectPendingAdjustmentsReviewedListApplet";
        const string ToReview = "Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet";

        /// <summary>E100 submits 250 and 1000; E200 approves the 250, E300 rejects the 1000 and E100's seeded deposit of -300.</summary>
        public static ServerApplication Decided()
        {
            ServerApplication clerk = PageDriver.NewSession("E100");
            PendingListTests.SubmitPending(clerk, "CRCOURT", "250");
            PendingListTests.SubmitPending(clerk, "CRCOURT", "1000");
            ToDoDriver supervisor = ToDoDriver.Open(PageDriver.SameSite(clerk, "E200"), ToReview);
            // The row is found by amount; the list shows the 250 submission as -250.
            supervisor.Command("OnClickApprovePendingToReviewAdjustment", supervisor.Column("Amount").ToList().IndexOf("-250"));
            ToDoDriver manager = ToDoDriver.Open(PageDriver.SameSite(clerk, "E300"), ToReview);
            // A manager sees only their own band by default. Loading all is needed to reach the
            // seeded deposit D_101.
            manager.Command("OnClickLoadAllPendingToReviewAdjustment");
            manager.Command("OnClickRejectPendingToReviewAdjustment",
                manager.Column("Amount").ToList().IndexOf("-1000"), manager.Column("ToReviewAdjustmentApprovalKey").ToList().IndexOf("D_101"));
            return clerk;
        }

        [Fact]
        public void ShowsTheDecisionsWithinTheSavedRange()
        {
            ServerApplication clerk = Decided();
            ToDoDriver list = ToDoDriver.Open(clerk, List);
            // Three rows: the approved 250, the rejected 1000 and the rejected deposit.
            Assert.Equal(3, list.Rows.Count);
            int approved = list.Column("Amount_PARL").ToList().IndexOf("-250");
            // The status text holds more than the word, so only containment is checked.
            Assert.Contains("Approved", list.Column("DisplayStatus_PARL")[approved]);
            Assert.Equal("E200", list.Column("ApprovedRejectedBy")[approved]);

            // Preferences are read when the list opens. The 200 to 400 range is matched by size
            // and keeps -250 and -300.
            clerk.Database.Execute("INSERT INTO EMPLOYEEPREFERENCE (EMPLOYEEKEY, NAME, VALUE) VALUES (1, 'MyWelririxAdjReviewedApprovalAmtFrom', '200'), (1, 'MyWelririxAdjReviewedApprovalAmtTo', '400')");
            list = ToDoDriver.Open(clerk, List);
            Assert.Equal(new[] { "-250", "-300" }, list.Column("Amount_PARL").OrderBy(a => a).ToArray());
        }

        [Fact]
        public void DoneRemovesTheRowsAndZoomOpensTheViewer()
        {
            ServerApplication clerk = Decided();
            ToDoDriver list = ToDoDriver.Open(clerk, List);

            // Done sets ISDONE on the approval and takes its row out of the list.
            list.Command("OnClickDoneReviewedAdjustment", list.Column("Amount_PARL").ToList().IndexOf("-1000"));
            Assert.Equal(2, list.Rows.Count);
            Assert.Equal(1L, clerk.Database.Scalar("SELECT ISDONE FROM ADJUSTMENTAPPROVAL R JOIN ADJUSTMENT A ON A.ADJUSTMENTKEY = R.ADJUSTMENTKEY WHERE A.AMOUNT = -1000"));

            list.Host.Zoom(list.Column("ReviewedAdjustmentApprovalKey").ToList().IndexOf("D_101"), "Amount_PARL");
            PageDriver viewer = PageDriver.Follow(clerk);
            Assert.Equal("Welririx.Billing.DepositAdjustmentInfoviewerApplet", viewer.Applet.GetType().FullName);
            Assert.Equal("Rejected", viewer.Text("ebStatus"));
        }
    }
}
