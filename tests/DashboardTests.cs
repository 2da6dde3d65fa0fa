/*
 * Tests the dashboard settings panels for the submitted, to-review and reviewed adjustment lists.
 * OpenPanel opens a panel through DashboardPanelHost with a starting title and refresh rate and
 * follows to it. The tests fill its fields and save through the host, then open the matching list
 * to see the saved filter applied. Saved values are also read back from the user's item config and
 * preferences.
 */
using System.Linq;
using Welririx.Core.Prefs;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class DashboardTests
    {
        /// <summary>The item's settings panel as the dashboard opens it, titled "Mine", refreshing every 5 minutes.</summary>
        static PageDriver OpenPanel(ServerApplication app, string item, string panel)
        {
            VisualApplet applet;
            DashboardPanelHost.Open(app, item, "Welririx.Billing." + panel, new MyWelririxItemUserConfig { Title = "Mine", RefreshRate = 5 }, out applet);
            // The applet comes back both through the out parameter and as the followed page, and
            // only the page is used.
            return PageDriver.Follow(app);
        }

        [Fact]
        public void TheSubmittedPanelKeepsItsFilterAndTheListFollowsIt()
        {
            ServerApplication app = PageDriver.NewSession("E100");
            PendingListTests.SubmitPending(app, "CRSVC", "300");
            PageDriver panel = OpenPanel(app, "Submitted", "MyDorverenAdjustmentsSubmittedFilterApplet");
            Assert.Equal("Mine", panel.Text("eb_DashboardTitle"));
            Assert.Equal("5", panel.Text("eb_DashboardRefresh"));
            // The billing cycle field is hidden on this panel.
            Assert.Equal(false, panel.Applet.GetControlAttribute("ebBillingCycle", "Visible"));

            panel.Fill("ebAdjustmentType", "crsvc", "eb_DashboardTitle", "Mine only", "eb_DashboardRefresh", "10");
            // Saving returns to the dashboard, and the lowercase type filter leaves only the
            // Account row in the submitted list.
            Assert.True(DashboardPanelHost.Save(panel.Applet).IsSuccess);
            Assert.Equal("~/Dashboard.aspx", app.Navigation);
            Assert.Equal(new[] { "Account" }, ToDoDriver.Open(app, "Welririx.Billing.ApproveRejectPendingAdjustmentsListApplet").Column("Type"));

            // Reopening shows the filter as typed, while the title and rate are read back from the
            // item's config.
            panel = OpenPanel(app, "Submitted", "MyDorverenAdjustmentsSubmittedFilterApplet");
            Assert.Equal("crsvc", panel.Text("ebAdjustmentType"));
            MyWelririxItemUserConfig config = DashboardPanelHost.ConfigOf(app.CurrentUser, "Submitted", "My submitted adjustments", 5);
            Assert.Equal("Mine only 10", config.Title + " " + config.RefreshRate);
        }

        [Fact]
        public void TheToReviewPanelFiltersTheReviewersList()
        {
            ServerApplication clerk = PageDriver.NewSession("E100");
            PendingListTests.SubmitPending(clerk, "CRCOURT", "250");
            PendingListTests.SubmitPending(clerk, "CRSVC", "300");
            ServerApplication supervisor = PageDriver.SameSite(clerk, "E200");
            PageDriver panel = OpenPanel(supervisor, "ToReview", "MyDorverenAdjustmentsToReviewFilterApplet");
            // Of the 250 and 300 submissions, only the CRSVC one passes the saved filter.
            panel.Fill("ebAdjustmentType", "CRSVC");
            DashboardPanelHost.Save(panel.Applet);
            Assert.Equal(new[] { "300" }, ToDoDriver.Open(supervisor, "Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet").Column("Amount"));
        }

        [Fact]
        public void TheReviewedPanelRefusesARangeThatIsNotOne()
        {
            ServerApplication clerk = ReviewedListTests.Decided();
            PageDriver panel = OpenPanel(clerk, "Reviewed", "MyDorverenAdjustmentsReviewedFilterApplet");
            // A "from" above "to" fails the save with a message and stores no preference.
            panel.Fill("ebApprovalAmtFrom", "400", "ebApprovalAmtTo", "200");
            Assert.False(DashboardPanelHost.Save(panel.Applet).IsSuccess);
            Assert.Equal(new[] { "The approval amount \"from\" must be less than \"to\"." }, panel.TakeMessages());
            Assert.Null(clerk.CurrentUser.Preferences.Get(MyDorverenAdjustmentsReviewedFilterApplet.ApprovalAmtFrom));

            panel.Fill("ebApprovalAmtFrom", "200", "ebApprovalAmtTo", "400");
            Assert.True(DashboardPanelHost.Save(panel.Applet).IsSuccess);
            // The range 200 to 400 keeps both decided amounts, -250 and -300, which are sorted as
            // text so the list's own order does not matter.
            Assert.Equal(new[] { "-250", "-300" }, ToDoDriver.Open(clerk, "Welririx.Billing.ApproveRejectPendingAdjustmentsReviewedListApplet").Column("Amount_PARL").OrderBy(a => a).ToArray());
        }
    }
}
