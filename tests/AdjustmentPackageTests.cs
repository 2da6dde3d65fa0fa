/*
 * Drives the adjustment package window for account 1000-02 through posted events, then checks its
 * grid, messages, totals and database rows. Each test starts a fresh session and opens the window.
 * It loads bills with OnClickLoadBills, edits rows through EditRow, and reads results back through
 * Bills and Column. Edited and SavedPackage build on each other: Edited types the header and loads
 * the last three bills before any row edit, and SavedPackage saves two credits and follows to the
 * approval window. Approval outcomes are then read straight from the ADJUSTMENT and
 * ADJUSTMENTAPPROVAL tables.
 */
using System.Data;
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class AdjustmentPackageTests
    {
        /// <summary>The package window for account 1000-02 (bills 50004, interim 50005, 50003, commercial 50007), as E100.</summary>
        public static PageDriver OpenPackage(ServerApplication app)
        {
            // Every test opens the window here, so the account and user asserted at the start of
            // LoadsTheLastBillsByTheCriteria hold for all of them.
            return PageDriver.Open(app, "Welririx.Billing.AdjustmentPackageApplet", 2);
        }

        public static GridState Bills(PageDriver page)
        {
            // The grid state carries both the bound DataView and column settings such as
            // visibility; Data stays null until a load binds it, as
            // TheNumberOfBillsIsLimitedBySetting shows.
            return (GridState)page.Applet.GetControlValue("grdBills");
        }

        static string[] Column(PageDriver page, string column)
        {
            // Reads one column of every shown row as text, in display order, so a whole column is
            // compared at once; DBNull cells come out as empty strings, which is how blank bill
            // types read as "".
            return Bills(page).Data.Cast<DataRowView>().Select(r => r[column].ToString()).ToArray();
        }

        /// <summary>Types a row's adjustment type and amount as a user does.</summary>
        public static void EditRow(PageDriver page, int row, string type, string amount)
        {
            // Posts both cells of one row in a single row-change event, using the grid's field
            // names grdBills$r$<row>$<column>; several rows can go in one post, as
            // ARowOfTheWrongTypeIsRefused does.
            page.Post("OnBillsGridRowChange", "grdBills$r$" + row + "$gcAdjustmentType", type, "grdBills$r$" + row + "$gcAdjustmentAmount", amount);
        }

        [Fact]
        public void LoadsTheLastBillsByTheCriteria()
        {
            PageDriver page = OpenPackage(PageDriver.NewSession());
            Assert.Equal("1000-02", page.Text("ebAccountNumber"));
            Assert.Equal("E100", page.Text("ebAdjustedBy"));

            // Three bills give five rows because a bill can span several rows; the bill type shows
            // only on a bill's first row, and interim bill 50005 is left out unless asked for.
            page.Post("OnClickLoadBills", "ebLastXBills", "3");
            Assert.Equal(new[] { "50004", "50004", "50003", "50003", "50007" }, Column(page, "gcBillNumber"));
            Assert.Equal(new[] { "RES", "", "RES", "", "COM" }, Column(page, "gcBillType"));
            // Without penalty rows the designator column stays hidden.
            Assert.False(Bills(page).Columns["gcTransactionDesignator"].Visible);

            // Narrowing to COM with penalties yields a Principal and a Penalty row, and the
            // LineItemAdjustmentType specifier prefills each of them, with CRCOURT here.
            page.Post("OnClickLoadBills", "ebBillType", "COM", "chkIncludePenalty", "on", "ddbDefaultAdjustmentTypeSpecifier", "LineItemAdjustmentType");
            Assert.Equal(new[] { "Principal", "Penalty" }, Column(page, "gcTransactionDesignator"));
            Assert.Equal(new[] { "CRCOURT", "CRCOURT" }, Column(page, "gcAdjustmentType"));
            Assert.True(Bills(page).Columns["gcTransactionDesignator"].Visible);

            // With the Specific specifier the default comes from ebSpecificAdjustmentType instead;
            // with interim bills included, 50005 heads the list and every row gets DRCORR.
            page.Post("OnSelectDefaultAdjustmentTypeSpecifier", "ddbDefaultAdjustmentTypeSpecifier", "Specific");
            page.Post("OnClickLoadBills", "ebBillType", "RES", "chkIncludeInterimBills", "on", "ebSpecificAdjustmentType", "DRCORR");
            Assert.Equal(new[] { "50005", "50004", "50004", "50003", "50003" }, Column(page, "gcBillNumber"));
            Assert.True(Column(page, "gcAdjustmentType").All(t => t == "DRCORR"));

            // Fields not posted keep their values, so the bill type is still RES when CRCOM is
            // checked against it and refused.
            page.Post("OnClickLoadBills", "ebSpecificAdjustmentType", "CRCOM");
            Assert.Equal("The adjustment type CRCOM does not belong to bill type RES.", page.ValidationMessage("ebSpecificAdjustmentType"));
            // The specific type is emptied so that only the bill type can fail.
            page.Post("OnClickLoadBills", "ebBillType", "XYZ", "ebSpecificAdjustmentType", "");
            Assert.Equal("Invalid BillType", page.ValidationMessage("ebBillType"));
        }

        [Fact]
        public void TheNumberOfBillsIsLimitedBySetting()
        {
            PageDriver page = OpenPackage(PageDriver.NewSession());
            // Asking for 5 when the setting allows 3 refuses the load, resets the field to 3 and
            // leaves the grid never bound.
            page.Post("OnClickLoadBills", "ebLastXBills", "5");
            Assert.Equal("No more than 3 bills can be loaded.", page.ValidationMessage("ebLastXBills"));
            Assert.Equal("3", page.Text("ebLastXBills"));
            Assert.Null(Bills(page).Data);

            // Zero is refused as well, but this time the grid is bound to an empty view rather
            // than left null.
            page.Post("OnClickLoadBills", "ebLastXBills", "0");
            Assert.Equal("Enter how many bills to load.", page.ValidationMessage("ebLastXBills"));
            Assert.Empty(Bills(page).Data);
        }

        [Fact]
        public void ARowOfTheWrongTypeIsRefused()
        {
            PageDriver page = OpenPackage(PageDriver.NewSession());
            page.Post("OnClickLoadBills");
            // CRCOM belongs to a different bill type than RES, so the cell is cleared and nothing
            // reaches the total, which stays 0.00.
            EditRow(page, 0, "CRCOM", "10");
            Assert.Equal("The adjustment type CRCOM does not belong to bill type RES.", page.ValidationMessage("grdBills!gcAdjustmentType"));
            Assert.Equal("", Column(page, "gcAdjustmentType")[0]);
            Assert.Equal("0.00", page.Text("ebTotalAdjustmentAmount"));

            // An amount with no type is refused with its own message.
            EditRow(page, 1, "", "10");
            Assert.Equal("Enter an adjustment type for the amount.", page.ValidationMessage("grdBills!gcAdjustmentType"));

            // A refused row leaves the rows after it checked on their own.
            page.Post("OnBillsGridRowChange", "grdBills$r$0$gcAdjustmentType", "XYZ", "grdBills$r$0$gcAdjustmentAmount", "10",
                "grdBills$r$2$gcAdjustmentType", "CRCOURT", "grdBills$r$2$gcAdjustmentAmount", "20");
            Assert.Equal("The adjustment type XYZ does not belong to bill type RES.", page.ValidationMessage("grdBills!gcAdjustmentType"));
            // Row 2's credit of 20 is still signed and stored as -20 even though row 0 in the same
            // post failed.
            Assert.Equal("-20", Column(page, "gcAdjustmentAmount")[2]);
        }

        [Fact]
        public void AValidRowGetsItsSignAndTheTotalsAndIsCheckedAgainstItsMaximum()
        {
            PageDriver page = OpenPackage(PageDriver.NewSession());
            page.Post("OnClickLoadBills");
            // A credit type turns the typed 20 into -20 and records the type's key; the adjustment
            // total carries the sign (-20.00), while the approval total shows 20.00.
            EditRow(page, 0, "CRCOURT", "20");
            Assert.Equal("-20", Column(page, "gcAdjustmentAmount")[0]);
            Assert.Equal("10", Column(page, "gcAdjustmentTypeKey")[0]);
            Assert.Equal("-20.00", page.Text("ebTotalAdjustmentAmount"));
            Assert.Equal("20.00", page.Text("ebTotalApprovalAmount"));

            // The DRCORR amount -30 exceeds what row 1 may still be adjusted by, so the message
            // names that row by bill, service and designator.
            EditRow(page, 1, "DRCORR", "-30");
            Assert.Equal("Bill 13, SEWER (Principal): the amount is more than can be adjusted.", page.ValidationMessage("grdBills!gcAdjustmentAmount"));

            // The edited grid is reloaded only when the user says so.
            page.Post("OnClickLoadBills");
            // TakeMessages returns the pending prompt, and Answer resolves it; with No the edited
            // amounts stay.
            Assert.Equal(new[] { "Loading the bills again discards the adjustments entered. Load them again?" }, page.TakeMessages());
            page.Applet.Answer("No");
            Assert.Equal("-20", Column(page, "gcAdjustmentAmount")[0]);
            page.Post("OnClickLoadBills");
            page.Applet.Answer("Yes");
            // After Yes the rows are loaded again with amounts 0, so the entered -20 is gone.
            Assert.Equal("0", Column(page, "gcAdjustmentAmount")[0]);
        }

        [Fact]
        public void TheCellLookupWritesTheChosenTypeIntoTheRow()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page = OpenPackage(app);
            // Penalties are included so a Penalty row exists; its index is looked up rather than
            // fixed.
            page.Post("OnClickLoadBills", "chkIncludePenalty", "on");
            int penalty = System.Array.IndexOf(Column(page, "gcTransactionDesignator"), "Penalty");
            // Clicking the cell with the typed prefix CR opens the lookup window, which Follow
            // returns as the next navigation.
            page.PostFrom("grdBills!gcAdjustmentType!" + penalty, "OnClickAdjustmentTypeCell", "grdBills$r$" + penalty + "$gcAdjustmentType", "CR");
            PageDriver lookup = PageDriver.Follow(app);
            Assert.NotNull(lookup);
            // Choosing the first lookup row and following back writes the choice into the clicked
            // row only, while the row above it stays blank.
            lookup.Post("OnChooseClick", "grLineItems$sel", "0");
            PageDriver.Follow(app);
            Assert.Equal("CRCOURT", Column(page, "gcAdjustmentType")[penalty]);
            Assert.Equal("", Column(page, "gcAdjustmentType")[penalty - 1]);
        }

        [Fact]
        public void WhatCanStillBeCreditedIsExactToTheCent()
        {
            ServerApplication app = PageDriver.NewSession();
            // A pending credit of 60 on line item 102, which row 2 edits, counts against that row;
            // the test expects its maximum to be exactly 0.2 as a decimal, so a 0.20 credit passes
            // with no message and totals -0.20.
            app.Database.Execute("INSERT INTO ADJUSTMENT (ACCOUNTKEY, AMOUNT, STATUS, LINEITEMKEY) VALUES (2, -60, 'P', 102)");
            PageDriver page = Edited(app, "2", "CRCOURT", "0.20");
            Assert.Equal(0.2m, Bills(page).Data[2]["gcMaxAdjAmount"]);
            Assert.Null(page.ValidationMessage("grdBills!gcAdjustmentAmount"));
            Assert.Equal("-0.20", page.Text("ebTotalAdjustmentAmount"));
        }

        [Fact]
        public void ClearEmptiesHeaderCriteriaAndGrid()
        {
            PageDriver page = OpenPackage(PageDriver.NewSession());
            page.Post("OnReasonChange", "ebReason", "CS");
            page.Post("OnClickLoadBills", "ebBillType", "RES");
            // Clear must reset the typed reason, the description that came with it, the load
            // criteria and the grid, which stays bound but holds 0 rows.
            page.Post("OnClearPackagedAdjustmentInfo");
            Assert.Equal("", page.Text("ebReason"));
            Assert.Equal("", page.Text("ebReasonDesc"));
            Assert.Equal("", page.Text("ebBillType"));
            Assert.Equal(0, Bills(page).Data.Count);
        }
    

        /// <summary>The package of account 1000-02 with its header typed, its bills loaded and the rows edited (row, type, amount).</summary>
        static PageDriver Edited(ServerApplication app, params string[] rows)
        {
            // Only the last three bills are loaded, so the row indexes used by the callers match
            // across tests.
            PageDriver page = OpenPackage(app);
            page.Post("OnAdjustmentTypeChange", "ebAdjustmentType", "CRCOURT");
            page.Post("OnReasonChange", "ebReason", "CS");
            page.Post("OnClickLoadBills", "ebLastXBills", "3");
            // Rows come in triples of row index, type and amount; a trailing incomplete triple is
            // skipped, and no arguments leave the grid unedited, which AnEmptyPackageIsNotSaved
            // relies on.
            for (int i = 0; i + 2 < rows.Length; i += 3) EditRow(page, int.Parse(rows[i]), rows[i + 1], rows[i + 2]);
            return page;
        }

        /// <summary>A package of two credits (60 on bill 50004, 50 on 50003) saved, showing its approval window.</summary>
        static PageDriver SavedPackage(ServerApplication app, out PageDriver page)
        {
            // Rows 0 and 2 hold line items 103 and 102, which the saved child adjustments show as
            // -60 and -50.
            page = Edited(app, "0", "CRCOURT", "60", "2", "CRCOURT", "50");
            page.Post("OnSavePackagedAdjustment");
            // Saving navigates to the approval window, which Follow returns, while the out
            // parameter keeps the package window.
            return PageDriver.Follow(app);
        }

        [Fact]
        public void APackageIsSubmittedThroughTheApprovalWindowAndReachesTheReviewers()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page;
            PageDriver approval = SavedPackage(app, out page);
            // Credits of 60 and 50 sum to 110, shown in parentheses on the type's line and as
            // 110.00 to approve.
            Assert.Equal("2 adjustments of type CRCOURT: ($110.00)", approval.Text("lblTotalByType1"));
            Assert.Equal("Total approval amount: $110.00 ", approval.Text("lblAdjustmentApprovalAmount"));
            approval.Post("OnAdjustmentApprovalSubmitClick", "HTMLComments", "Two bills");
            // Submitting leaves no further navigation.
            Assert.Null(PageDriver.Follow(app));

            DataRow parent = app.Database.Query("SELECT ADJUSTMENTKEY, AMOUNT, APPROVALAMOUNT, STATUS FROM ADJUSTMENT WHERE ISPARENTADJUSTMENT = 1").Rows[0];
            // The parent stores the signed sum -110, an approval amount of 110 and status P; its
            // children are the two credits in save order.
            Assert.Equal("-110 110 P", parent[1] + " " + parent[2] + " " + parent[3]);
            Assert.Equal(new[] { "103 -60", "102 -50" }, app.Database.Query("SELECT LINEITEMKEY, AMOUNT FROM ADJUSTMENT WHERE PARENTADJUSTMENTKEY = @p0 ORDER BY ADJUSTMENTKEY", parent[0])
                .Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]).ToArray());
            // A single approval record holds the submitter and the typed comments.
            Assert.Equal("E100 Two bills", app.Database.Query("SELECT SUBMITTEDBY, SUBMISSIONCOMMENTS FROM ADJUSTMENTAPPROVAL WHERE ADJUSTMENTKEY = @p0", parent[0])
                .Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]).Single());

            // User E200 on the same site finds the package in the to-review list by its source
            // type.
            ToDoDriver supervisor = ToDoDriver.Open(PageDriver.SameSite(app, "E200"), "Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet");
            Assert.Contains("Package", supervisor.Column("SourceType"));

            // Within the first level's link (100 for CRCOURT) the package and its adjustments are approved at once.
            app = PageDriver.NewSession();
            // 60 plus 40 makes exactly 100, the link itself, so the parent and both children are
            // approved at once and no approval record is written.
            page = Edited(app, "0", "CRCOURT", "60", "2", "CRCOURT", "40");
            page.Post("OnSavePackagedAdjustment");
            PageDriver.Follow(app).Post("OnAdjustmentApprovalSubmitClick");
            Assert.Equal("A A A", string.Join(" ", app.Database.Query("SELECT STATUS FROM ADJUSTMENT").Rows.Cast<DataRow>().Select(r => r[0])));
            Assert.Equal(0L, app.Database.Scalar("SELECT COUNT(*) FROM ADJUSTMENTAPPROVAL"));

            // A header type with several current setups is saved with the newest of them.
            app = PageDriver.NewSession();
            page = Edited(app, "0", "CRCOURT", "60", "2", "CRCOURT", "50");
            // The header type is posted with the save itself; the test expects setup key 15 on the
            // saved adjustment and the package approval applet as the next window.
            page.Post("OnSavePackagedAdjustment", "ebAdjustmentType", "DRCORR");
            Assert.Equal(15, ((IAdjustment)page.Applet.CompList.GetByID("Adjustment")).AdjustmentTypeSetup.LineItemSetupKey);
            Assert.Equal("Welririx.Billing.PackagedAdjustmentApprovalApplet", PageDriver.Follow(app).Applet.GetType().FullName);
        }

        [Fact]
        public void ADecisionOnThePackageReachesItsAdjustments()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page;
            // The package is saved and submitted, then E200 approves its row, found in the
            // to-review list by source type.
            SavedPackage(app, out page).Post("OnAdjustmentApprovalSubmitClick");
            ToDoDriver supervisor = ToDoDriver.Open(PageDriver.SameSite(app, "E200"), "Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet");
            supervisor.Command("OnClickApprovePendingToReviewAdjustment", System.Array.IndexOf(supervisor.Column("SourceType"), "Package"));

            // The decision on the parent is carried to both children, so all three rows are
            // approved by E200.
            Assert.Equal(new[] { "A E200", "A E200", "A E200" }, app.Database.Query("SELECT STATUS, STATUSBY FROM ADJUSTMENT WHERE ISPARENTADJUSTMENT = 1 OR PARENTADJUSTMENTKEY > 0")
                .Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]).ToArray());
        }

        [Fact]
        public void ASingleRowIsSavedAsASingleAdjustmentOnlyWhenTheUserSaysYes()
        {
            ServerApplication app = PageDriver.NewSession();
            // Row 4 is line item 108 of the commercial bill, and a credit of 110 there is the only
            // edited row, so the single-adjustment prompt appears.
            PageDriver page = Edited(app, "4", "CRCOURT", "110");
            page.Post("OnSavePackagedAdjustment");
            Assert.Equal(new[] { "The package holds a single adjustment. Save it as a single adjustment?" }, page.TakeMessages());
            page.Applet.Answer("No");
            // Answering No cancels the save without navigating.
            Assert.Null(app.Navigation);

            page.Post("OnSavePackagedAdjustment");
            page.Applet.Answer("Yes");
            // Yes opens the ordinary single adjustment approval window, not the package one.
            PageDriver approval = PageDriver.Follow(app);
            Assert.Equal("Adjustment Approval", approval.Applet.TabTitle);
            approval.Post("OnAdjustmentApprovalSubmitClick");
            Assert.Null(PageDriver.Follow(app));
            // The result is one adjustment rather than a package: line item 108, -110, pending,
            // with one approval record.
            Assert.Equal("108 -110 P 1", string.Join(" ", app.Database.Query("SELECT A.LINEITEMKEY, A.AMOUNT, A.STATUS, COUNT(R.ADJUSTMENTAPPROVALKEY) FROM ADJUSTMENT A " +
                "JOIN ADJUSTMENTAPPROVAL R ON R.ADJUSTMENTKEY = A.ADJUSTMENTKEY GROUP BY A.ADJUSTMENTKEY").Rows[0].ItemArray));

            // A credit of 20 stays within the first level's link, so after Yes it is approved at
            // once and no approval window opens.
            PageDriver withinLimit = Edited(app, "0", "CRCOURT", "20");
            withinLimit.Post("OnSavePackagedAdjustment");
            withinLimit.Applet.Answer("Yes");
            Assert.Null(PageDriver.Follow(app));
            Assert.Equal("A", app.Database.Scalar("SELECT STATUS FROM ADJUSTMENT WHERE LINEITEMKEY = 103"));
        }

        [Fact]
        public void AnEmptyPackageIsNotSaved()
        {
            PageDriver page = Edited(PageDriver.NewSession());
            page.Post("OnSavePackagedAdjustment");
            // With no amounts entered, saving stops at this message.
            Assert.Equal(new[] { "Enter at least one adjustment amount." }, page.TakeMessages());
        }

        [Fact]
        public void AMaximumThatShrankMeanwhileStopsTheSaveAndShowsTheNewMaximum()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page;
            PageDriver approval = SavedPackage(app, out page);
            // Once the approval window is open, an approved -30 on line item 103 (row 0) is added,
            // so row 0's credit of 60 no longer fits.
            app.Database.Execute("INSERT INTO ADJUSTMENT (ACCOUNTKEY, LINEITEMKEY, AMOUNT, STATUS, TRANSACTIONDESIGNATOR) VALUES (2, 103, -30, 'A', 0)");
            approval.Post("OnAdjustmentApprovalSubmitClick");

            // Submitting returns to the same package window instead of finishing; it shows the new
            // maximum of 35.4 and the row's message, and no parent adjustment is saved.
            Assert.Same(page.Applet, PageDriver.Follow(app).Applet);
            Assert.Equal("35.4", Column(page, "gcMaxAdjAmount")[0]);
            Assert.Equal("Bill 13, WATER (Principal): the amount is more than can be adjusted.", page.ValidationMessage("grdBills!gcAdjustmentAmount"));
            Assert.Equal(0L, app.Database.Scalar("SELECT COUNT(*) FROM ADJUSTMENT WHERE ISPARENTADJUSTMENT = 1"));
        }
    }
}
