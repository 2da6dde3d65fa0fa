/*
 * Tests the reviewer's adjustment viewer opened from the to-review list. ReviewList has E100
 * submit a 250 credit and opens E200's list on the same site; OpenRow runs the list's open command
 * and follows to the viewer. Locked reads two control attributes to tell whether the viewer still
 * accepts a decision. The tests check it after approving, after rejecting and after another user
 * decides first.
 */
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class ApprovalViewerTests
    {
        const string List = "Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet";

        /// <summary>E100 submits 250; E200's to-review list then holds it (newest) and E100's seeded deposit of -300.</summary>
        static ToDoDriver ReviewList(out ServerApplication reviewer)
        {
            ServerApplication clerk = PageDriver.NewSession("E100");
            PendingListTests.SubmitPending(clerk, "CRCOURT", "250");
            reviewer = PageDriver.SameSite(clerk, "E200");
            return ToDoDriver.Open(reviewer, List);
        }

        static PageDriver OpenRow(ServerApplication reviewer, ToDoDriver list, int row)
        {
            list.Command("OnClickOpenPendingToReviewAdjustment", row);
            return PageDriver.Follow(reviewer);
        }

        static bool Locked(PageDriver viewer)
        {
            // Both must hold: the approve button disabled and the comments box not enabled; an
            // attribute that is not set makes Equals false.
            return true.Equals(viewer.Applet.GetControlAttribute("btnApprove", "disabled"))
                && false.Equals(viewer.Applet.GetControlAttribute("HTMLApprovalRejectionComments", "enabled"));
        }

        [Fact]
        public void OpensTheRowAndStepsToTheNextOne()
        {
            ServerApplication reviewer;
            ToDoDriver list = ReviewList(out reviewer);

            // Row 0 is the newest entry, E100's submission, shown with the submitter's display
            // name and the submission comments.
            PageDriver viewer = OpenRow(reviewer, list, 0);
            Assert.Equal("1000-01", viewer.Text("ebAccount"));
            Assert.Equal("CRCOURT", viewer.Text("ebAdjustmentTypeCode"));
            Assert.Equal("Alice Adams", viewer.Text("ebSubmittedByName"));
            Assert.Equal("check 250", viewer.Text("HTMLComments"));
            Assert.False(Locked(viewer));

            // Next steps to the seeded deposit adjustment on 1000-03, with its own comments and
            // submission time.
            viewer.Post("OnInfoNextClick");
            Assert.Equal("1000-03", viewer.Text("ebAccount"));
            Assert.Equal("Deposit applied twice", viewer.Text("HTMLAdjustmentComments"));
            Assert.Equal("2026-12-01 09:16", viewer.Text("ebSubmissionDate"));

            VisualApplet none;
            // Opening the viewer applet directly, outside the list, fails and leaves no applet.
            Assert.False(reviewer.OpenApplet("Welririx.Billing.ApproveRejectPendingAdjustmentsApprovalApplet", null, out none, "17", "grdAdjustmentsToReview").IsSuccess);
            Assert.Null(none);
        }

        [Fact]
        public void ApproveAndRejectSaveTheCommentsAndLockTheViewer()
        {
            ServerApplication reviewer;
            ToDoDriver list = ReviewList(out reviewer);
            PageDriver viewer = OpenRow(reviewer, list, 0);

            // Approving stores status A and the comments, then locks the viewer.
            viewer.Post("OnClickApproveToReviewPendingAdjustment", "HTMLApprovalRejectionComments", "fine");
            Assert.True(Locked(viewer));
            Assert.Equal(new object[] { "A", "fine" }, reviewer.Database.Query("SELECT STATUS, APPROVALCOMMENTS FROM ADJUSTMENTAPPROVAL").Rows[0].ItemArray);

            viewer.Post("OnInfoNextClick");
            Assert.Equal("1000-01", viewer.Text("ebAccount"));

            viewer.Post("OnCloseClick");
            // The approved item has left the list, so row 0 now opens the deposit, which is
            // unlocked.
            viewer = OpenRow(reviewer, list, 0);
            Assert.False(Locked(viewer));
            // The clear rule empties the typed comments.
            viewer.Post("DefaultClearRule", "HTMLApprovalRejectionComments", "typed");
            Assert.Equal("", viewer.Text("HTMLApprovalRejectionComments"));
            viewer.Post("OnClickRejectToReviewPendingAdjustment", "HTMLApprovalRejectionComments", "applied once only");
            // A deposit's rejection goes to DEPOSITADJUSTMENTAPPROVAL, with status R and the
            // rejection comments.
            Assert.Equal(new object[] { "R", "applied once only" }, reviewer.Database.Query("SELECT STATUS, REJECTIONCOMMENTS FROM DEPOSITADJUSTMENTAPPROVAL WHERE ADJUSTMENTAPPROVALKEY = 101").Rows[0].ItemArray);

            viewer.Post("OnCloseClick");
            // With both items decided, the list is empty after closing.
            Assert.Equal(0, list.Rows.Count);
        }

        [Fact]
        public void AnAdjustmentDecidedElsewhereIsNotSavedAgain()
        {
            ServerApplication reviewer;
            ToDoDriver list = ReviewList(out reviewer);
            PageDriver viewer = OpenRow(reviewer, list, 0);
            // A third user, E300, loads all pending adjustments and rejects the Account row while
            // E200's viewer is still open.
            ToDoDriver other = ToDoDriver.Open(PageDriver.SameSite(reviewer, "E300"), List);
            other.Command("OnClickLoadAllPendingToReviewAdjustment");
            other.Command("OnClickRejectPendingToReviewAdjustment", other.Column("Type").ToList().IndexOf("Account"));

            viewer.Post("OnClickApproveToReviewPendingAdjustment", "HTMLApprovalRejectionComments", "late");

            // The late approval is refused with a message, the stored R stays, and the viewer
            // stays unlocked for now.
            Assert.Equal("The adjustment has already been approved or rejected.", viewer.TakeMessages().Single());
            Assert.Equal("R", reviewer.Database.Scalar("SELECT STATUS FROM ADJUSTMENTAPPROVAL"));
            Assert.False(Locked(viewer));

            // After stepping away and back, the viewer shows the row as decided and locked.
            viewer.Post("OnInfoPreviousClick");
            viewer.Post("OnInfoNextClick");
            viewer.Post("OnInfoPreviousClick");
            Assert.True(Locked(viewer));
        }
    }
}
