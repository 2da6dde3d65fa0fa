using System.Data;
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class LookupTests
    {
        /// <summary>
        /// Each search window names its result grid differently. The first of these ids holding a
        /// GridState is used, and First throws if none does.
        /// </summary>
        static string GridOf(PageDriver search)
        {
            return new[] { "grResults", "grBillTypes", "grLineItems", "grAdjTypes" }.First(id => search.Applet.GetControlValue(id) is GridState);
        }

        /// <summary>
        /// Values come back as strings, in the grid's current row order.
        /// </summary>
        static string[] Shown(PageDriver search, string column)
        {
            DataView rows = ((GridState)search.Applet.GetControlValue(GridOf(search))).Data;
            return rows.Cast<DataRowView>().Select(r => r[column].ToString()).ToArray();
        }

        static void Choose(PageDriver search, int row)
        {
            // The row index is posted as the grid's "$sel" value, as a click on that row would
            // send it.
            search.Post("OnChooseClick", GridOf(search) + "$sel", row.ToString());
        }

        [Fact]
        public void BillTypeLookupHandsTheChosenBillTypeBack()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page = AdjustAccountTests.OpenMain(app);

            // Typing "C" before opening the lookup narrows it to the one matching bill type.
            page.PostFrom("ebBillType", "OnBillTypePopupSelect", "ebBillType", "C");
            PageDriver lookup = PageDriver.Follow(app);
            Assert.Equal(new[] { "COM" }, Shown(lookup, "BillType"));
            Choose(lookup, 0);
            PageDriver.Follow(app);
            Assert.Equal("COM", page.Text("ebBillType"));
            Assert.Equal(3, ((IAdjustment)page.Applet.CompList.GetByID("Adjustment")).BillType.BillTypeKey);

            // Closing the lookup without a choice leaves the earlier bill type in place.
            page.PostFrom("ebBillType", "OnBillTypePopupSelect");
            lookup = PageDriver.Follow(app);
            lookup.Post("OnCloseClick");
            PageDriver.Follow(app);
            Assert.Equal("COM", page.Text("ebBillType"));
        }

        [Fact]
        public void AdjustmentTypeLookupListsOnlyTheBillTypesTypes()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page = AdjustAccountTests.OpenMain(app);
            // MISC has no adjustment types, so the lookup does not open and the message lands on
            // the bill type field.
            page.Post("OnBillTypeChange", "ebBillType", "MISC");
            page.Post("OnAdjustmentTypePopupSelect");
            Assert.Equal("The bill type has no adjustment types.", page.ValidationMessage("ebBillType"));

            page.Post("OnBillTypeChange", "ebBillType", "RES");
            // Typing a code into the field opens the lookup already narrowed to that code.
            page.Post("OnAdjustmentTypeChange", "ebAdjustmentType", "DRCORR");
            PageDriver lookup = PageDriver.Follow(app);
            Assert.Equal(new[] { "Billing correction debit" }, Shown(lookup, "Description"));

            // An empty code lists every RES type in this order, so row 2 is CRLATE.
            lookup.Post("PerformSearch", "ebCode", "");
            Assert.Equal(new[] { "CRCOURT", "DRCORR", "CRLATE", "CRSVC" }, Shown(lookup, "Code"));
            Choose(lookup, 2);
            PageDriver.Follow(app);
            Assert.Equal("CRLATE", page.Text("ebAdjustmentType"));
            Assert.Equal("Late fee reversal", page.Text("ebAdjustmentDesc"));
            Assert.Equal(12, ((IAdjustment)page.Applet.CompList.GetByID("Adjustment")).AdjustmentTypeSetup.LineItemSetupKey);
        }

        [Fact]
        public void ReasonAndPrioritySearchFillTheChosenOne()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page = AdjustAccountTests.OpenMain(app);

            // "B" matches only the BE reason.
            page.PostFrom("ebReason", "OnClickReasonPopup", "ebReason", "B");
            PageDriver search = PageDriver.Follow(app);
            Assert.Equal(new[] { "BE" }, Shown(search, "Code"));
            Choose(search, 0);
            PageDriver.Follow(app);
            Assert.Equal("Billing error", page.Text("ebReasonDesc"));

            page.PostFrom("ebPriority", "OnClickPriorityPopup");
            search = PageDriver.Follow(app);
            Assert.Equal("Approval Priority", search.Applet.TabTitle);
            // Row 2 of the priority list is LOW.
            Choose(search, 2);
            PageDriver.Follow(app);
            Assert.Equal("LOW", page.Text("ebPriority"));
            Assert.Equal("Low", page.Text("ebPriorityDesc"));
        }

        [Fact]
        public void SeveralMatchingEmployeesOpenTheEmployeeSearch()
        {
            ServerApplication app = PageDriver.NewSession();
            PageDriver page = AdjustAccountTests.OpenMain(app);

            // "E" matches four employees, so a search window opens instead of filling the field.
            page.Post("OnAdjustedByChange", "ebAdjustedBy", "E");
            PageDriver search = PageDriver.Follow(app);
            Assert.Equal(new[] { "E100", "E200", "E300", "E400" }, Shown(search, "EmployeeID"));
            Choose(search, 2);
            PageDriver.Follow(app);
            Assert.Equal("E300", page.Text("ebAdjustedBy"));
            Assert.Equal("Carol Chen", page.Text("ebAdjustedByName"));
        }

        [Fact]
        public void AdjustmentTypeSearchFiltersByDesignationAndEffectiveness()
        {
            ServerApplication app = PageDriver.NewSession();
            // With CRLATE expired, the default search leaves it out.
            app.Database.Execute("UPDATE LINEITEMSETUP SET EXPIREDATE = '2021-01-01' WHERE LINEITEM = 'CRLATE'");
            // The popup is opened directly, with no calling window.
            PageDriver search = PageDriver.Open(app, "Welririx.Billing.AdjustAccountAdjustmentTypePopupApplet", (string)null);
            Assert.True(search.LoadResult.IsSuccess);
            Assert.Contains("CRCOURT", Shown(search, "Code"));
            Assert.DoesNotContain("CRLATE", Shown(search, "Code"));
            Assert.DoesNotContain("WATER", Shown(search, "Code"));

            search.Post("PerformSearch", "ddDesignation", "DR", "ckEffectiveOnly", "on");
            Assert.Equal(new[] { "DRCORR", "DRCORR" }, Shown(search, "Code"));

            // ckEffectiveOnly is not posted here, so expired types such as CRLATE come back.
            search.Post("PerformSearch", "ddDesignation", "CR");
            Assert.Contains("CRLATE", Shown(search, "Code"));
            Choose(search, 0);
            // Choosing a row closes the popup, so its window is no longer registered.
            Assert.Null(app.GetApplet(search.Applet.WindowID));
        }
    }
}
