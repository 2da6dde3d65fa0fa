using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Billing
{
    /// <summary>The adjustment approval lists: account and deposit approval requests in one query, a page at a time.</summary>
    public partial class Adjustment
    {
        const int ListPageSize = 10;

        /// <summary>
        /// The columns of an approval list row, for requests (alias R) of adjustments (alias A) of one kind;
        /// the adjustment type's line-item setup is joined as LINEITEMSETUP3.
        /// </summary>
        static string ListSelect(string tranTable, string sourceType, string requests, string adjustments)
        {
            return "SELECT '" + tranTable + "' AS TRANTABLE, R.ADJUSTMENTAPPROVALKEY AS AdjustmentApprovalKey, A.ADJUSTMENTKEY AS AdjustmentKey, " +
                "ACC.ACCOUNTKEY AS AccountKey, ACC.ACCOUNTNUMBER AS AccountNumber, ACC.BILLINGCYCLE AS BillingCycle, " +
                "LIS.LINEITEM AS LineItem, A.LINEITEMKEY AS LineItemKey, CAST(COALESCE(B.BILLNUMBER, '1') AS TEXT) AS Bill, B.BILLKEY AS BillKey, " +
                "BT.BILLTYPE AS BillType, A.AMOUNT AS Amount, A.APPROVALAMOUNT AS ApprovalAmount, A.PRIORITYCODE AS Priority, " +
                "MAX(1, (SELECT COUNT(*) FROM " + adjustments + " C WHERE C.PARENTADJUSTMENTKEY = A.ADJUSTMENTKEY)) AS AdjustmentsCount, " +
                "'" + sourceType + "' AS SourceType, LINEITEMSETUP3.LINEITEM AS AdjustmentType, A.REASONCODE AS Reason, " +
                "R.STATUS AS Status, R.SUBMITTEDBY AS SubmittedBy, R.SUBMISSIONDATETIME AS SubmissionDateTime, R.SUBMISSIONCOMMENTS AS SubmissionComments, " +
                "R.APPROVEDBY AS ApprovedBy, R.APPROVALDATETIME AS ApprovalDateTime, R.APPROVALCOMMENTS AS ApprovalComments, " +
                "R.REJECTEDBY AS RejectedBy, R.REJECTIONDATETIME AS RejectionDateTime, R.REJECTIONCOMMENTS AS RejectionComments " +
                "FROM " + requests + " R JOIN " + adjustments + " A ON A.ADJUSTMENTKEY = R.ADJUSTMENTKEY " +
                "JOIN ACCOUNT ACC ON ACC.ACCOUNTKEY = A.ACCOUNTKEY " +
                "LEFT JOIN LINEITEMSETUP LINEITEMSETUP3 ON LINEITEMSETUP3.LINEITEMSETUPKEY = A.LINEITEMSETUPKEY " +
                "LEFT JOIN LINEITEM LI ON LI.LINEITEMKEY = A.LINEITEMKEY " +
                "LEFT JOIN LINEITEMSETUP LIS ON LIS.LINEITEMSETUPKEY = LI.LINEITEMSETUPKEY " +
                "LEFT JOIN BILL B ON B.BILLKEY = LI.BILLKEY " +
                "LEFT JOIN BILLTYPE BT ON BT.BILLTYPEKEY = A.BILLTYPEKEY ";
        }

        static readonly string[] s_roots = { "AdjustmentApproval.", "DepositAdjustmentApproval.", "Adjustment.", "DepositAdjustment." };

        /// <summary>The column of the list query that a common id of the adjustment (or of its request) names.</summary>
        static string WhereColumn(string commonID)
        {
            string id = commonID;
            foreach (string root in s_roots)
            {
                if (id.StartsWith(root)) id = id.Substring(root.Length);
            }
            switch (id)
            {
                case "Priority": return "A.PRIORITYCODE";
                case "Account.BillingCycle": return "ACC.BILLINGCYCLE";
                case "AdjustmentTypeSetup.Code": return "LINEITEMSETUP3.LINEITEM";
                case "AdjustmentTypeSetup.LineItemSetupKey": return "A.LINEITEMSETUPKEY";
                case "Amount": return "A.AMOUNT";
                case "AdjustmentKey":
                case "DepositAdjustmentKey": return "A.ADJUSTMENTKEY";
                default: throw new ArgumentException("No list column for " + commonID);
            }
        }

        static readonly Dictionary<string, string> s_sortColumns = new Dictionary<string, string>
        {
            { "Adjustment.Account.AccountKey", "AccountKey" },
            { "Adjustment.Account.Number", "AccountNumber" },
            { "Adjustment.LineItem.LineItemKey", "LineItemKey" },
            { "Adjustment.LineItem.LineItemSetup.Code", "LineItem" },
            { "Adjustment.LineItem.Bill.BillNumber", "Bill" },
            { "Adjustment.LineItem.Bill.BillKey", "BillKey" },
            { "Adjustment.Amount", "Amount" },
            { "Adjustment.ApprovalAmount", "ApprovalAmount" },
            { "Adjustment.Priority", "Priority" },
            { "AdjustmentApproval.Adjustment.Account.BillingCycle", "BillingCycle" },
            { "Adjustment.AdjustmentTypeSetup.Code", "AdjustmentType" },
            { "Adjustment.Reason.Code", "Reason" },
            { "SubmittedBy.EmployeeID", "SubmittedBy" },
        };

        /// <summary>The list column a sort's common id names: the mapped ones, or a column of the list itself.</summary>
        static string SortColumn(string commonID)
        {
            string column;
            return s_sortColumns.TryGetValue(commonID, out column) ? column : commonID;
        }

        /// <summary>Runs a list of account requests and deposit requests, each part with its conditions.</summary>
        Result GetApprovalList(ref DataTablePager pager, string accountCondition, DBOperativeCollection whereAccount,
            string depositCondition, DBOperativeCollection whereDeposit, List<object> values)
        {
            string account = whereAccount.RenderWhere(WhereColumn, values);
            string accountSql = ListSelect("A", "Account", "ADJUSTMENTAPPROVAL", "ADJUSTMENT") + "WHERE " + accountCondition + (account.Length > 0 ? " AND (" + account + ")" : "");
            string deposit = whereDeposit.RenderWhere(WhereColumn, values);
            string depositSql = ListSelect("D", "Deposit", "DEPOSITADJUSTMENTAPPROVAL", "DEPOSITADJUSTMENT") + "WHERE " + depositCondition + (deposit.Length > 0 ? " AND (" + deposit + ")" : "");
            pager = new DataTablePager(Database, accountSql + " UNION ALL " + depositSql, values.ToArray(), SortColumn, ListPageSize);
            return pager.GoToPage(0);
        }

        /// <summary>The current employee's approval requests, account and deposit, that still wait for a decision.</summary>
        public Result GetSubmittedPendingAdjustments(ref DataTablePager pager, DBOperativeCollection whereAccount, DBOperativeCollection whereDeposit)
        {
            List<object> values = new List<object> { User.Employee.EmployeeID };
            string condition = "R.STATUS = 'S' AND R.SUBMITTEDBY = @p0";
            return GetApprovalList(ref pager, condition, whereAccount, condition, whereDeposit, values);
        }

        /// <summary>
        /// The current employee's requests, account and deposit, that were approved or rejected and not yet
        /// marked done, whose approval amount (the amount without its sign where none is set) lies in the
        /// range; a bound of NullDefault.DecimalDefault is no bound.
        /// </summary>
        public Result GetReviewedAdjustments(ref DataTablePager pager, decimal fromApprovalAmount, decimal toApprovalAmount)
        {
            List<object> values = new List<object> { User.Employee.EmployeeID, fromApprovalAmount, toApprovalAmount };
            string condition = "R.STATUS IN ('A', 'R') AND R.ISDONE = 0 AND R.ISDISPLAYED = 1 AND R.SUBMITTEDBY = @p0" +
                (fromApprovalAmount != NullDefault.DecimalDefault ? " AND COALESCE(NULLIF(A.APPROVALAMOUNT, 0), ABS(A.AMOUNT)) >= @p1" : "") +
                (toApprovalAmount != NullDefault.DecimalDefault ? " AND COALESCE(NULLIF(A.APPROVALAMOUNT, 0), ABS(A.AMOUNT)) <= @p2" : "");
            return GetApprovalList(ref pager, condition, new DBOperativeCollection(), condition, new DBOperativeCollection(), values);
        }

        /// <summary>
        /// The requests, account and deposit, that others submitted and that wait for a decision, as far
        /// as the conditions allow (the reviewer's preferences and approval band; load-all widens the band,
        /// which the conditions carry).
        /// </summary>
        public Result GetForReviewAdjustments(ref DataTablePager pager, DBOperativeCollection whereAccount, DBOperativeCollection whereDeposit, bool loadAll)
        {
            List<object> values = new List<object> { User.Employee.EmployeeID };
            string condition = "R.STATUS IN ('S', 'E') AND R.SUBMITTEDBY <> @p0";
            return GetApprovalList(ref pager, condition, whereAccount, condition, whereDeposit, values);
        }
    }
}
