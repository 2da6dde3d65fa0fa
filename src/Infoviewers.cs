using System;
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
        public int LineItemKey { get; set; }

        [Column("BILLKEY")]
        public int BillKey { get; set; }

        public ILineItemSetup LineItemSetup { get { return Sub(ref m_setup); } }

        [Column("LINEITEMSETUPKEY")]
        int SetupKeyColumn { get { return LineItemSetup.LineItemSetupKey; } set { LineItemSetup.LineItemSetupKey = value; } }

        [Column("AMOUNT")]
        public decimal Amount { get; set; }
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
