/*
 * Drives the adjust-account window through PageDriver sessions. Each test opens the main applet
 * and posts change handlers box by box, as a user would. It then checks box text, validation
 * messages, follow-on windows and the rows written to ADJUSTMENT and ADJUSTMENTAPPROVAL. OpenMain
 * and Fill are shared setup, and Fill runs before OnAdjustAccountClick so that every required box
 * is set. Results are read back through Rows, which queries the page's own database, and through
 * PageDriver.Follow, which shows whether the click opened another window.
 */
using System;
using System.Data;
using System.Linq;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class AdjustAccountTests
    {
        /// <summary>
        /// Applet name passed both to PageDriver.Open and, in the privilege test, straight to
        /// ServerApplication.OpenApplet.
        /// </summary>
        public const string MainApplet = "Welririx.Billing.AdjustAccountMainApplet";

        /// <summary>The adjust-account window for account 1000-01, as E100.</summary>
        public static PageDriver OpenMain(ServerApplication app)
        {
            // The trailing 1 is passed through unchanged; a later test finds ACCOUNTKEY 1 on the
            // saved row.
            return PageDriver.Open(app, MainApplet, 1);
        }

        /// <summary>Types bill type, adjustment type, amount and reason as a user does, each box raising its change handler.</summary>
        public static void Fill(PageDriver page, string billType, string type, string amount)
        {
            // Bill type goes first: posting an adjustment type with no bill type set fails with
            // the bill-type message, as the checks test shows.
            page.Post("OnBillTypeChange", "ebBillType", billType);
            page.Post("OnAdjustmentTypeChange", "ebAdjustmentType", type);
            page.Post("OnChangeAmount", "ebTransaction", amount);
            // Reason is always CS here; callers cannot choose it.
            page.Post("OnReasonChange", "ebReason", "CS");
        }

        /// <summary>
        /// Runs raw SQL against the database behind the page, so saved rows are checked directly
        /// rather than through the window.
        /// </summary>
        static DataRowCollection Rows(PageDriver page, string sql)
        {
            return page.Database.Query(sql).Rows;
        }

        [Fact]
        public void OpensForAnAdjusterAndNotWithoutThePrivilege()
        {
            PageDriver page = OpenMain(PageDriver.NewSession("E100"));
            Assert.Equal("1000-01", page.Text("ebAccountNumber"));
            Assert.Equal("E100", page.Text("ebAdjustedBy"));
            Assert.Equal("Alice Adams", page.Text("ebAdjustedByName"));
            // Only the date part is compared, because the box also holds a time of day.
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), page.Text("ebAdjustmentDateTime"));

            ServerApplication noPrivilege = PageDriver.NewSession("E400");
            VisualApplet applet;
            // Opening without the privilege still reports success but yields a null applet, so the
            // out value is what shows the refusal.
            Assert.True(noPrivilege.OpenApplet(MainApplet, null, out applet, 1).IsSuccess);
            Assert.Null(applet);
        }

        [Fact]
        public void BillTypeAdjustmentTypeAndAmountAreChecked()
        {
            PageDriver page = OpenMain(PageDriver.NewSession());

            // The error lands on the adjustment-type box but carries the bill-type message.
            page.Post("OnAdjustmentTypeChange", "ebAdjustmentType", "CRCOURT");
            Assert.Equal("Enter a valid, active bill type.", page.ValidationMessage("ebAdjustmentType"));

            page.Post("OnBillTypeChange", "ebBillType", "OLD");
            Assert.Equal("Enter a valid, active bill type.", page.ValidationMessage("ebBillType"));

            // Lower-case res is accepted as a bill type.
            page.Post("OnBillTypeChange", "ebBillType", "res");
            page.Post("OnAdjustmentTypeChange", "ebAdjustmentType", "NOPE");
            Assert.Equal("Enter a valid adjustment type.", page.ValidationMessage("ebAdjustmentType"));

            page.Post("OnAdjustmentTypeChange", "ebAdjustmentType", "CRCOURT");
            Assert.Equal("Courtesy credit", page.Text("ebAdjustmentDesc"));
            // A courtesy credit turns a positive 40 into -40.00: the sign is forced negative and
            // the amount is shown with two decimals.
            page.Post("OnChangeAmount", "ebTransaction", "40");
            Assert.Equal("-40.00", page.Text("ebTransaction"));

            page.Post("OnAdjustmentTypeChange", "ebAdjustmentType", "CRSVC");
            // With CRSVC an entered -40 stays -40.00 and is not flipped positive.
            page.Post("OnChangeAmount", "ebTransaction", "-40");
            Assert.Equal("-40.00", page.Text("ebTransaction"));
        }

        [Fact]
        public void AdjusterReasonAndPriorityAreLookedUp()
        {
            PageDriver page = OpenMain(PageDriver.NewSession());

            page.Post("OnAdjustedByChange", "ebAdjustedBy", "E300");
            // Lower-case me resolves to a reason, so the reason code is matched without regard to
            // case.
            page.Post("OnReasonChange", "ebReason", "me");
            page.Post("OnPriorityChange", "ebPriority", "HIGH");
            Assert.Equal("Carol Chen", page.Text("ebAdjustedByName"));
            Assert.Equal("Meter reading error", page.Text("ebReasonDesc"));
            Assert.Equal("High", page.Text("ebPriorityDesc"));

            page.Post("OnAdjustedByChange", "ebAdjustedBy", "X9");
            page.Post("OnReasonChange", "ebReason", "XX");
            page.Post("OnPriorityChange", "ebPriority", "XX");
            Assert.Equal("No employee has this ID.", page.ValidationMessage("ebAdjustedBy"));
            Assert.Equal("Enter a valid reason.", page.ValidationMessage("ebReason"));
            Assert.Equal("Enter a valid priority.", page.ValidationMessage("ebPriority"));
            // A failed reason lookup blanks the description instead of keeping the earlier one.
            Assert.Equal("", page.Text("ebReasonDesc"));
        }

        [Fact]
        public void APartialEmployeeIDIsNoAdjuster()
        {
            PageDriver page = OpenMain(PageDriver.NewSession());
            Fill(page, "RES", "CRCOURT", "40");
            // e3 is a lower-case prefix of a real ID, and it must not match partially.
            page.Post("OnAdjustedByChange", "ebAdjustedBy", "e3");
            Assert.Equal("No employee has this ID.", page.ValidationMessage("ebAdjustedBy"));
            Assert.Equal("", page.Text("ebAdjustedByName"));

            // The click is made with the rejected ID still in the box; no saved row may name e3 as
            // adjuster.
            page.Post("OnAdjustAccountClick");
            Assert.Equal(0, Rows(page, "SELECT * FROM ADJUSTMENT WHERE ADJUSTEDBY = 'e3'").Count);
        }

        [Fact]
        public void ClearEmptiesTheAdjustment()
        {
            PageDriver page = OpenMain(PageDriver.NewSession());
            Fill(page, "RES", "CRCOURT", "40");
            // The comment text is posted with the clear click itself and still comes back empty.
            page.Post("OnClearAdjustAccountClick", "Htmlcomments1", "note");

            foreach (string box in new[] { "ebBillType", "ebAdjustmentType", "ebAdjustmentDesc", "ebReason", "ebReasonDesc", "ebPriorityDesc", "Htmlcomments1" })
            {
                Assert.Equal("", page.Text(box));
            }
            // The amount resets to 0.00, and the adjuster falls back to the session user rather
            // than to blank.
            Assert.Equal("0.00", page.Text("ebTransaction"));
            Assert.Equal("E100", page.Text("ebAdjustedBy"));
        }

        [Fact]
        public void AnAmountWithinTheAdjustersLimitIsSavedApproved()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page = OpenMain(app);
            Fill(page, "RES", "CRCOURT", "50");

            // The comments travel with the click, posted into Htmlcomments1.
            page.Post("OnAdjustAccountClick", "Htmlcomments1", "goodwill");

            DataRow saved = Rows(page, "SELECT * FROM ADJUSTMENT").Cast<DataRow>().Single();
            // Status A and no approval row mean 50 is within E100's own limit; the amount is
            // stored negative, as shown.
            Assert.Equal("A", saved["STATUS"]);
            Assert.Equal(-50.0, Convert.ToDouble(saved["AMOUNT"]));
            Assert.Equal("goodwill", saved["COMMENTS"]);
            Assert.Equal(1L, saved["ACCOUNTKEY"]);
            Assert.Equal(0, Rows(page, "SELECT * FROM ADJUSTMENTAPPROVAL").Count);
            // A null Follow means no second window was opened.
            Assert.Null(PageDriver.Follow(app));
        }

        [Fact]
        public void AnAmountAboveItGoesThroughTheApprovalWindow()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page = OpenMain(app);
            Fill(page, "RES", "CRCOURT", "250");
            page.Post("OnAdjustAccountClick", "Htmlcomments1", "long outage");

            // Above the limit the click opens the approval window and saves nothing yet.
            PageDriver approval = PageDriver.Follow(app);
            Assert.Contains("requires approval by Supervisor", approval.Text("lblDescription"));
            Assert.Equal(0, Rows(page, "SELECT * FROM ADJUSTMENT").Count);

            approval.Post("OnAdjustmentApprovalSubmitClick", "HTMLComments", "please approve");

            DataRow saved = Rows(page, "SELECT * FROM ADJUSTMENT").Cast<DataRow>().Single();
            // Only after submission is the adjustment saved, as P with the original comments.
            Assert.Equal("P", saved["STATUS"]);
            Assert.Equal("long outage", saved["COMMENTS"]);
            DataRow request = Rows(page, "SELECT * FROM ADJUSTMENTAPPROVAL").Cast<DataRow>().Single();
            // The request, status S, holds the submission comments and links back by
            // ADJUSTMENTKEY.
            Assert.Equal("S", request["STATUS"]);
            Assert.Equal("E100", request["SUBMITTEDBY"]);
            Assert.Equal("please approve", request["SUBMISSIONCOMMENTS"]);
            Assert.Equal(saved["ADJUSTMENTKEY"], request["ADJUSTMENTKEY"]);
            Assert.Null(PageDriver.Follow(app));
            // After submission the main window is gone from the session as well.
            Assert.Null(app.GetApplet(page.Applet.WindowID));
        }

        [Fact]
        public void AnAmountBeyondEveryLevelIsRefused()
        {
            PageDriver page = OpenMain(PageDriver.NewSession());
            Fill(page, "RES", "CRCOURT", "6000");

            page.Post("OnAdjustAccountClick");

            // The refusal comes as a single window message, not as a box validation message, and
            // nothing is saved.
            Assert.Contains("No approval level may approve this amount", Assert.Single(page.TakeMessages()));
            Assert.Equal(0, Rows(page, "SELECT * FROM ADJUSTMENT").Count);
        }

        [Fact]
        public void ATypeNotOfTheBillTypeIsRefused()
        {
            PageDriver page = OpenMain(PageDriver.NewSession());
            Fill(page, "COM", "CRLATE", "20");

            page.Post("OnAdjustAccountClick");

            // The mismatch between COM and CRLATE is reported on the adjustment-type box after the
            // click, and no row is written.
            Assert.Equal("The adjustment type does not belong to the bill type.", page.ValidationMessage("ebAdjustmentType"));
            Assert.Equal(0, Rows(page, "SELECT * FROM ADJUSTMENT").Count);
        }

        [Fact]
        public void AdvancedApprovalDecidesByTheTargetLevel()
        {
            ServerApplication app = PageDriver.NewSession();
            // The setting is changed in this session's database before the window is opened.
            app.Database.Execute("UPDATE BILLINGSETTING SET VALUE = 'Y' WHERE NAME = 'AdvancedApproval'");
            PageDriver page = OpenMain(app);
            // CRSVC for 50 is saved as approved with no follow-on window.
            Fill(page, "RES", "CRSVC", "50");
            page.Post("OnAdjustAccountClick");
            Assert.Null(PageDriver.Follow(app));
            Assert.Equal("A", Rows(page, "SELECT STATUS FROM ADJUSTMENT").Cast<DataRow>().Single()[0]);

            // A second window in the same session leaves the first row in place, so the query
            // below filters on STATUS.
            page = OpenMain(app);
            Fill(page, "RES", "CRCOURT", "250");
            page.Post("OnAdjustAccountClick");
            PageDriver approval = PageDriver.Follow(app);
            Assert.Contains("requires approval", approval.Text("lblDescription"));
            approval.Post("OnAdjustmentApprovalSubmitClick");

            DataRow saved = Rows(page, "SELECT * FROM ADJUSTMENT WHERE STATUS = 'P'").Cast<DataRow>().Single();
            // The pending row records approval level key 2, and the single approval request points
            // at this same adjustment.
            Assert.Equal(2L, saved["APPROVALLEVELKEY"]);
            Assert.Equal(saved["ADJUSTMENTKEY"], Rows(page, "SELECT ADJUSTMENTKEY FROM ADJUSTMENTAPPROVAL").Cast<DataRow>().Single()[0]);
        }
    }
}
