using System.Linq;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class ResubmitViewerTests
    {
        const string Reviewed = "Welririx.Billing.ApproveRejectPendingAdjustmentsReviewedListApplet";
        const string ToReview = "Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet";

        /// <summary>E100 submits 250; E200 rejects it and E100's seeded deposit; E100's reviewed list then holds both, the account one first.</summary>
        static ToDoDriver ReviewedList(out ServerApplication clerk)
        {
            clerk = PageDriver.NewSession("E100");
            PendingListTests.SubmitPending(clerk, "CRCOURT", "250");
            ToDoDriver supervisor = ToDoDriver.Open(PageDriver.SameSite(clerk, "E200"), ToReview);
            // Rows 0 and 1 are rejected in one command.
            supervisor.Command("OnClickRejectPendingToReviewAdjustment", 0, 1);
            return ToDoDriver.Open(clerk, Reviewed);
        }

        /// <summary>
        /// Attributes are compared with Equals. A missing attribute therefore counts as not locked,
        /// and both conditions must hold.
        /// </summary>
        static bool Locked(PageDriver viewer)
        {
            return true.Equals(viewer.Applet.GetControlAttribute("btnResubmit", "disabled"))
                && false.Equals(viewer.Applet.GetControlAttribute("HTMLResubmissionComments", "enabled"));
        }

        /// <summary>Opens the resubmission comments section, types the comments and resubmits.</summary>
        static void Resubmit(PageDriver viewer, string comments)
        {
            viewer.PostFrom("lblReSubmissionComments", "OnClickReSubmissionComments");
            viewer.Post("OnResubmitReviewedAdjustmentClick", "HTMLResubmissionComments", comments);
        }

        [Fact]
        public void OpensARejectedAdjustmentWithItsComments()
        {
            ServerApplication clerk;
            ToDoDriver list = ReviewedList(out clerk);
            list.Command("OnClickResubmitReviewedAdjustment", 0);
            PageDriver viewer = PageDriver.Follow(clerk);

            Assert.Equal("1000-01", viewer.Text("ebAccount"));
            Assert.Equal("Bob Brown", viewer.Text("ebRejectedByName"));
            // A rejected adjustment opens unlocked so it can be resubmitted.
            Assert.False(Locked(viewer));
            Assert.Equal("View", viewer.Text("lblSubmissionComments"));

            // The label toggles between View and Hide as the section opens and closes.
            viewer.PostFrom("lblSubmissionComments", "OnClickSubmissionComments");
            Assert.Equal("Hide", viewer.Text("lblSubmissionComments"));
            Assert.Equal("check 250", viewer.Text("HTMLSubmissionComments"));

            // The next row is the rejected deposit, account 1000-03.
            viewer.Post("OnInfoNextClick");
            Assert.Equal("1000-03", viewer.Text("ebAccount"));
        }

        [Fact]
        public void SteppingToAnApprovedAdjustmentShowsNoRejecter()
        {
            ServerApplication clerk = ReviewedListTests.Decided();
            // With this submission time on the approved adjustment, row 0 opens a rejected one and
            // the next row is the approved one.
            clerk.Database.Execute("UPDATE ADJUSTMENTAPPROVAL SET SUBMISSIONDATETIME = '2026-12-03 10:00:00' WHERE STATUS = 'A'");
            ToDoDriver list = ToDoDriver.Open(clerk, Reviewed);
            list.Command("OnClickResubmitReviewedAdjustment", 0);
            PageDriver viewer = PageDriver.Follow(clerk);
            Assert.Equal("Carol Chen", viewer.Text("ebRejectedByName"));

            viewer.Post("OnInfoNextClick");
            // An approved adjustment leaves both rejecter fields empty instead of keeping the
            // previous row's.
            Assert.Equal("", viewer.Text("ebRejectedBy"));
            Assert.Equal("", viewer.Text("ebRejectedByName"));
        }

        [Fact]
        public void ResubmittingPutsItBackForReviewAndLocks()
        {
            ServerApplication clerk;
            ToDoDriver list = ReviewedList(out clerk);
            list.Command("OnClickResubmitReviewedAdjustment", 0);
            PageDriver viewer = PageDriver.Follow(clerk);

            Resubmit(viewer, "meter reread, please approve");
            // Once resubmitted, the button is disabled and the comments box can no longer be
            // edited.
            Assert.True(Locked(viewer));
            viewer.Post("OnInfoNextClick");
            Assert.Equal("1000-01", viewer.Text("ebAccount"));

            viewer.Post("OnCloseClick");
            // Row 0 now opens an adjustment that can still be resubmitted.
            list.Command("OnClickResubmitReviewedAdjustment", 0);
            viewer = PageDriver.Follow(clerk);
            Assert.False(Locked(viewer));
            Resubmit(viewer, "deposit doubled");

            ToDoDriver supervisor = ToDoDriver.Open(PageDriver.SameSite(clerk, "E200"), ToReview);
            // Both resubmissions reach the supervisor's list with their new comments.
            Assert.Equal(new[] { "deposit doubled", "meter reread, please approve" }, supervisor.Column("SubmissionComments").OrderBy(c => c).ToArray());
            viewer.Post("OnCloseClick");
            // Closing the viewer refreshes the reviewed list, which is then empty.
            Assert.Equal(0, list.Rows.Count);
        }
    }
}
