/*
 * Checks the approval level setup grid against the APPROVALLEVELSETUP table. Each test opens a
 * fresh session and posts an add, change or delete event with grid field values. It then compares
 * the names shown in the grid with the stored names ordered by LEVELORDER.
 */
using System.Data;
using System.Linq;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
    public class ApprovalLevelSetupTests
    {
        const string Applet = "Welririx.Billing.AdjustAccountApprovalLevelSetupApplet";
        const string Grid = "gridApprovalLevel";

        static PageDriver OpenSetup()
        {
            return PageDriver.Open(PageDriver.NewSession(), Applet);
        }

        static string[] Names(PageDriver page)
        {
            // Names are read in the grid's display order, so comparing them with StoredNames also
            // checks that the grid was reloaded in level order.
            DataView shown = ((GridState)page.Applet.GetControlValue(Grid)).Data;
            return shown.Cast<DataRowView>().Select(r => (string)r["Name"]).ToArray();
        }

        static string[] StoredNames(PageDriver page)
        {
            return page.Database.Query("SELECT NAME FROM APPROVALLEVELSETUP ORDER BY LEVELORDER").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
        }

        [Fact]
        public void OpeningListsTheSeededLevelsByOrder()
        {
            PageDriver page = OpenSetup();

            Assert.True(page.LoadResult.IsSuccess);
            Assert.Equal(new[] { "Clerk", "Supervisor", "Manager", "Director" }, Names(page));
        }

        [Fact]
        public void AddSavesTheNewRowAndReloadsTheGrid()
        {
            PageDriver page = OpenSetup();

            // A new row's fields use the $n$0 prefix, and order 5 places Executive after the four
            // seeded levels.
            var result = page.Post("OnAddApprovalLevelClick",
                "gridApprovalLevel$n$0$gcName", "Executive", "gridApprovalLevel$n$0$gcDescription", "Chief financial officer", "gridApprovalLevel$n$0$gcOrder", "5");

            Assert.True(result.IsSuccess);
            Assert.Equal(new[] { "Clerk", "Supervisor", "Manager", "Director", "Executive" }, StoredNames(page));
            Assert.Equal(StoredNames(page), Names(page));
        }

        [Fact]
        public void ChangeUpdatesTheEditedRow()
        {
            PageDriver page = OpenSetup();

            // Changing row 0's order to 5 moves it from first to last in both the table and the
            // grid.
            page.Post("OnChangeApprovalLevelClick", "gridApprovalLevel$r$0$gcName", "Senior clerk", "gridApprovalLevel$r$0$gcOrder", "5");

            Assert.Equal(new[] { "Supervisor", "Manager", "Director", "Senior clerk" }, StoredNames(page));
            Assert.Equal(StoredNames(page), Names(page));
        }

        [Fact]
        public void DeleteRemovesTheMarkedRows()
        {
            PageDriver page = OpenSetup();

            // Row 3, Director, is marked for deletion through its $d$ checkbox field.
            page.Post("OnDeleteApprovalLevelClick", "gridApprovalLevel$d$3", "on");

            Assert.Equal(new[] { "Clerk", "Supervisor", "Manager" }, StoredNames(page));
            Assert.Equal(StoredNames(page), Names(page));
        }

        [Fact]
        public void DuplicateNameOrOrderShowsTheMessageAndSavesNothing()
        {
            PageDriver page = OpenSetup();

            // Order 2 here and the name Clerk below are already taken; each post still succeeds,
            // the refusal arrives as one message, and the table keeps its four seeded rows.
            var added = page.Post("OnAddApprovalLevelClick", "gridApprovalLevel$n$0$gcName", "Executive", "gridApprovalLevel$n$0$gcOrder", "2");
            Assert.True(added.IsSuccess);
            Assert.Contains("own name and order", Assert.Single(page.TakeMessages()));

            var changed = page.Post("OnChangeApprovalLevelClick", "gridApprovalLevel$r$2$gcName", "Clerk");
            Assert.True(changed.IsSuccess);
            Assert.Contains("own name and order", Assert.Single(page.TakeMessages()));

            Assert.Equal(new[] { "Clerk", "Supervisor", "Manager", "Director" }, StoredNames(page));
        }
    }
}
