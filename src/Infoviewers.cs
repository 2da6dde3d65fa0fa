using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;

namespace Welririx.Billing
{
    /// <summary>A bill of an account (table BILL).</summary>
    [Table("BILL")]
    public class Bill : BillingComponent
    {
        [Column("BILLKEY", Key = true)]
        public int BillKey { get; set; }

        [Column("BILLNUMBER")]
        public string BillNumber { get; set; }

        [Column("ACCOUNTKEY")]
        public int AccountKey { get; set; }

        [Column("BILLDATE")]
        public DateTime BillDate { get; set; }

        [Column("AMOUNT")]
        public decimal Amount { get; set; }

        [Column("ISINTERIM")]
        public bool IsInterim { get; set; }

        public Result LoadByNumber()
        {
            return LoadWhere("BILLNUMBER = @p0", BillNumber);
        }
    }

    /// <summary>A line item of a bill (table LINEITEM).</summary>
    [Table("LINEITEM")]
    public class LineItem : BillingComponent
    {
        LineItemSetup m_setup;

        [Column("LINEITEMKEY", Key = true)]
        public long LineItemKey { get; set; }

        [Column("BILLKEY")]
        public int BillKey { get; set; }

        public ILineItemSetup LineItemSetup { get { return Sub(ref m_setup); } }

        [Column("LINEITEMSETUPKEY")]
        int SetupKeyColumn { get { return LineItemSetup.LineItemSetupKey; } set { LineItemSetup.LineItemSetupKey = value; } }

        [Column("AMOUNT")]
        public decimal Amount { get; set; }

        [Column("PENALTYAMOUNT")]
        public decimal PenaltyAmount { get; set; }
    }

    public interface ILineItemCollection
    {
        Result LoadLineItemsForAdjustmentPackage(int accountKey, int lastXBills, bool includePenalty, bool includeInterimBills, int billTypeKey, ref DataTable lineItems);
        Result LoadLineItemsAdjustableAmount(ref DataTable lineItems);
    }

    /// <summary>
    /// Line items as the adjustment package grid shows them: one row for the principal of each line item and,
    /// when asked, one for its penalty, with the amount that can still be credited.
    /// </summary>
    public class LineItemCollection : BusinessCollection<LineItem>, ILineItemCollection
    {
        /// <summary>What is charged for a part of a line item, less the credits of the adjustments on it that are not cancelled or rejected, to the cent.</summary>
        const string Adjustable =
            "ROUND((CASE WHEN @designator = 1 THEN LI.PENALTYAMOUNT ELSE LI.AMOUNT END) + COALESCE((SELECT SUM(A.AMOUNT) FROM ADJUSTMENT A " +
            "WHERE A.LINEITEMKEY = LI.LINEITEMKEY AND A.TRANSACTIONDESIGNATOR = @designator AND A.STATUS NOT IN ('C', 'R') AND A.AMOUNT < 0), 0), 2)";

        /// <summary>The grid's columns, in the order the package screen builds its rows in.</summary>
        static DataTable GridTable()
        {
            DataTable table = new DataTable("LineItems");
            table.Columns.Add("gcBillKey", typeof(int));
            table.Columns.Add("gcLineItemKey", typeof(long));
            table.Columns.Add("gcLineItemSetupKey", typeof(int));
            table.Columns.Add("gcBillType", typeof(string));
            table.Columns.Add("gcBillDate", typeof(DateTime));
            table.Columns.Add("gcBillNumber", typeof(string));
            table.Columns.Add("gcLineItemDescription", typeof(string));
            table.Columns.Add("gcLineItemAmount", typeof(decimal));
            table.Columns.Add("gcLineItem", typeof(string));
            table.Columns.Add("gcLineItemDesignation", typeof(string));
            table.Columns.Add("gcBillingCycle", typeof(string));
            table.Columns.Add("gcAccountNumber", typeof(string));
            table.Columns.Add("gcComment", typeof(string));
            table.Columns.Add("gcAdjustmentTypeKey", typeof(int));
            table.Columns.Add("gcMaxAdjAmount", typeof(decimal));
            table.Columns.Add("gcAdjustedAmount", typeof(decimal));
            table.Columns.Add("gcAdjustmentAmount", typeof(decimal));
            table.Columns.Add("gcAdjustmentType", typeof(string));
            table.Columns.Add("gcTransactionDesignator", typeof(string));
            table.Columns.Add("gcRowNumber", typeof(int));
            return table;
        }

        /// <summary>
        /// The line items of the account's last bills (newest first; of the bill type unless it is 1; interim
        /// bills only when asked), each with its setup's default adjustment type, as a principal row and, with includePenalty, a penalty row where it has
        /// a penalty. The bill type shows on the first row of each bill.
        /// </summary>
        public Result LoadLineItemsForAdjustmentPackage(int accountKey, int lastXBills, bool includePenalty, bool includeInterimBills, int billTypeKey, ref DataTable lineItems)
        {
            DataTable rows = Database.Query(
                "SELECT B.BILLKEY, B.BILLNUMBER, B.BILLDATE, BT.BILLTYPE, LI.LINEITEMKEY, LI.AMOUNT, LI.PENALTYAMOUNT, S.LINEITEMSETUPKEY, S.LINEITEM, S.DESCRIPTION, S.DESIGNATION, " +
                "COALESCE(T.LINEITEMSETUPKEY, 1) AS ADJUSTMENTTYPEKEY, COALESCE(T.LINEITEM, '') AS ADJUSTMENTTYPE, " +
                Adjustable.Replace("@designator", "0") + " AS PRINCIPALMAX, " + Adjustable.Replace("@designator", "1") + " AS PENALTYMAX " +
                "FROM (SELECT * FROM BILL WHERE ACCOUNTKEY = @p0 AND (@p1 = 1 OR BILLTYPEKEY = @p1) AND (@p2 = 1 OR ISINTERIM = 0) ORDER BY BILLDATE DESC, BILLKEY DESC LIMIT @p3) B " +
                "JOIN BILLTYPE BT ON BT.BILLTYPEKEY = B.BILLTYPEKEY JOIN LINEITEM LI ON LI.BILLKEY = B.BILLKEY JOIN LINEITEMSETUP S ON S.LINEITEMSETUPKEY = LI.LINEITEMSETUPKEY " +
                "LEFT JOIN LINEITEMSETUP T ON T.LINEITEMSETUPKEY = S.ADJUSTMENTTYPEKEY " +
                "ORDER BY B.BILLDATE DESC, B.BILLKEY DESC, LI.LINEITEMKEY",
                accountKey, billTypeKey, includeInterimBills, lastXBills);
            lineItems = GridTable();
            object previousBill = null;
            foreach (DataRow row in rows.Rows)
            {
                string billType = Equals(row["BILLKEY"], previousBill) ? "" : Converter.CastToString(row["BILLTYPE"]);
                previousBill = row["BILLKEY"];
                AddRow(lineItems, row, billType, "Principal", row["AMOUNT"], row["PRINCIPALMAX"]);
                if (includePenalty && Converter.ConvertToDecimal(row["PENALTYAMOUNT"]) != 0m)
                {
                    AddRow(lineItems, row, "", "Penalty", row["PENALTYAMOUNT"], row["PENALTYMAX"]);
                }
            }
            return Result.Success;
        }

        static void AddRow(DataTable table, DataRow row, string billType, string designator, object amount, object max)
        {
            table.Rows.Add(Converter.CastToInt(row["BILLKEY"]), Convert.ToInt64(row["LINEITEMKEY"]), Converter.CastToInt(row["LINEITEMSETUPKEY"]), billType,
                BusinessComponent.FromDbValue(row["BILLDATE"], typeof(DateTime)), Converter.CastToString(row["BILLNUMBER"]), Converter.CastToString(row["DESCRIPTION"]),
                Converter.ConvertToDecimal(amount), Converter.CastToString(row["LINEITEM"]), Converter.CastToString(row["DESIGNATION"]), "", "", "",
                Converter.CastToInt(row["ADJUSTMENTTYPEKEY"]), Converter.ConvertToDecimal(max), Converter.ConvertToDecimal(amount) - Converter.ConvertToDecimal(max), 0m,
                Converter.CastToString(row["ADJUSTMENTTYPE"]), designator, table.Rows.Count + 1);
        }

        /// <summary>Reads again, for each row, what its line item part charges and how much of it can still be credited.</summary>
        public Result LoadLineItemsAdjustableAmount(ref DataTable lineItems)
        {
            foreach (DataRow row in lineItems.Rows)
            {
                int designator = Converter.CastToString(row["gcTransactionDesignator"]) == "Penalty" ? 1 : 0;
                DataTable current = Database.Query("SELECT (CASE WHEN @p1 = 1 THEN LI.PENALTYAMOUNT ELSE LI.AMOUNT END) AS CHARGED, " +
                    Adjustable.Replace("@designator", "@p1") + " AS MAXIMUM FROM LINEITEM LI WHERE LI.LINEITEMKEY = @p0", row["gcLineItemKey"], designator);
                if (current.Rows.Count == 0) continue;
                row["gcLineItemAmount"] = Converter.ConvertToDecimal(current.Rows[0]["CHARGED"]);
                row["gcMaxAdjAmount"] = Converter.ConvertToDecimal(current.Rows[0]["MAXIMUM"]);
            }
            return Result.Success;
        }
    }

    /// <summary>A viewer of one record by its key: the component of the moniker, kept under the id, on the page.</summary>
    public abstract class RecordViewerApplet : InfoViewerApplet
    {
        readonly string m_moniker;
        readonly string m_componentID;
        readonly string m_page;
        readonly string m_title;

        protected RecordViewerApplet(string moniker, string componentID, string page, string title)
        {
            m_moniker = moniker;
            m_componentID = componentID;
            m_page = page;
            m_title = title;
        }

        protected override string PageUrl { get { return PagePath + m_page; } }

        protected string Title { get { return m_title; } }

        protected override Result SetDefaultValues()
        {
            return base.SetDefaultValues() + CompList.Add(m_moniker, m_componentID);
        }

        public Result InitView(int key)
        {
            return ShowRecord(m_componentID, key, m_title);
        }
    }

    public class AdjustmentInfoviewerApplet : RecordViewerApplet
    {
        public AdjustmentInfoviewerApplet() : base("Welririx.Billing.Adjustment", "Adjustment", "/AdjustmentInfoviewer.aspx", "Adjustment") { }
    }

    /// <summary>Shows a deposit adjustment, on the adjustment viewer's page.</summary>
    public class DepositAdjustmentInfoviewerApplet : RecordViewerApplet
    {
        public DepositAdjustmentInfoviewerApplet() : base("Welririx.Billing.DepositAdjustment", "Adjustment", "/AdjustmentInfoviewer.aspx", "Deposit Adjustment") { }
    }

    public class AccountInformationViewerApplet : RecordViewerApplet
    {
        public AccountInformationViewerApplet() : base("Welririx.Billing.Account", "Account", "/AccountInformationViewer.aspx", "Account") { }
    }

    public class ManageLineItemInfoviewerApplet : RecordViewerApplet
    {
        public ManageLineItemInfoviewerApplet() : base("Welririx.Billing.LineItem", "LineItem", "/ManageLineItemInfoviewer.aspx", "Line Item") { }
    }

    /// <summary>Shows a bill, found by its number.</summary>
    public class BillInfoViewerApplet : RecordViewerApplet
    {
        public BillInfoViewerApplet() : base("Welririx.Billing.Bill", "Bill", "/BillInfoViewer.aspx", "Bill") { }

        public new Result InitView(int billNumber)
        {
            Bill bill = (Bill)CompList.GetByID("Bill");
            bill.BillNumber = billNumber.ToString();
            Result result = bill.LoadByNumber();
            return result.IsSuccess ? result + OpenModalWindow(PageUrl, 600, 450, Title) : result;
        }
    }
}
