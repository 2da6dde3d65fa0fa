using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Resources;

namespace Welririx.Billing
{
    /// <summary>The status of an adjustment or of an approval request; stored as its one-letter code.</summary>
    public enum ApprovalStatus
    {
        None = 0,
        PendingApproval = 'P',
        Submitted = 'S',
        Approved = 'A',
        Rejected = 'R',
        Cancelled = 'C',
        ADJUSTMENT_STATUS_APPROVED = Approved,
        ADJUSTMENT_STATUS_REJECTED = Rejected
    }

    /// <summary>What part of a line item an adjustment is for; the grid's texts "Principal" and "Penalty" name them too.</summary>
    public enum TransactionDesignator
    {
        PrincipalCharge = 0,
        PenaltyCharge = 1,
        Principal = PrincipalCharge,
        Penalty = PenaltyCharge
    }

    /// <summary>Comments typed with an adjustment or an approval.</summary>
    public class Comments
    {
        public Comments()
        {
            Text = NullDefault.StringDefault;
        }

        public string Text { get; set; }

        public Result CopyFrom(Comments other)
        {
            Text = other.Text;
            return Result.Success;
        }
    }

    /// <summary>An approval level an adjustment needs (key 1 and below: none).</summary>
    public class ApprovalLevel
    {
        public ApprovalLevel()
        {
            ApprovalLevelName = NullDefault.StringDefault;
        }

        public int ApprovalLevelKey { get; set; }
        public string ApprovalLevelName { get; set; }
    }

    /// <summary>The component base of adjustments and approvals: sub-components made on first use, status codes.</summary>
    public abstract class BillingComponent : BusinessComponent
    {
        /// <summary>The sub-component in the field, made on first use; it works on this component's database.</summary>
        protected T Sub<T>(ref T field) where T : BusinessComponent, new()
        {
            if (field == null) field = new T();
            field.Database = Database;
            field.User = User;
            return field;
        }

        protected static string CodeOf(ApprovalStatus status)
        {
            return status == ApprovalStatus.None ? NullDefault.StringDefault : ((char)status).ToString();
        }

        protected static ApprovalStatus StatusOf(string code)
        {
            return string.IsNullOrEmpty(code) ? ApprovalStatus.None : (ApprovalStatus)code[0];
        }
    }

    public interface IAdjustment
    {
        int AdjustmentKey { get; set; }
        IAccount Account { get; }
        IBillType BillType { get; set; }
        LineItem LineItem { get; }
        TransactionDesignator TransactionDesignator { get; set; }
        ILineItemSetup AdjustmentTypeSetup { get; }
        decimal Amount { get; set; }
        decimal ApprovalAmount { get; set; }
        DateTime AdjustmentDateTime { get; set; }
        IEmployee AdjustedBy { get; set; }
        IEmployee StatusBy { get; }
        ApprovalStatus Status { get; set; }
        bool IsFullyPaid { get; set; }
        IAdjustmentReason Reason { get; set; }
        IApprovalPriority Priority { get; set; }
        Comments Comments { get; }
        ApprovalLevel ApprovalLevel { get; }
        ApprovalLevel TargetLevel { get; }
        bool IsParentAdjustment { get; set; }
        bool IsAdvancedApprovalRequired { get; }
        AdjustmentApprovalCollection AdustmentApprovals { get; }
        IAdvancedApproval GetAdvanceApprovalInstance();
        Result Add(bool validate);
        Result Load();
        Result Update();
        Result CopyFrom(IAdjustment other);
        Result GetSubmittedPendingAdjustments(ref Welririx.Core.Data.Paging.DataTablePager pager, Welririx.Core.Data.DBOperativeCollection whereAccount, Welririx.Core.Data.DBOperativeCollection whereDeposit);
        Result GetReviewedAdjustments(ref Welririx.Core.Data.Paging.DataTablePager pager, decimal fromApprovalAmount, decimal toApprovalAmount);
        Result GetForReviewAdjustments(ref Welririx.Core.Data.Paging.DataTablePager pager, Welririx.Core.Data.DBOperativeCollection whereAccount, Welririx.Core.Data.DBOperativeCollection whereDeposit, bool loadAll);
    }

    /// <summary>An adjustment of an account: stored in ADJUSTMENT with the keys and codes of its parts.</summary>
    [Table("ADJUSTMENT")]
    public partial class Adjustment : BillingComponent, IAdjustment
    {
        Account m_account;
        BillType m_billType;
        LineItemSetup m_typeSetup;
        Employee m_adjustedBy;
        Employee m_statusBy;
        AdjustmentReason m_reason;
        ApprovalPriority m_priority;
        readonly Comments m_comments = new Comments();
        readonly ApprovalLevel m_approvalLevel = new ApprovalLevel();
        readonly ApprovalLevel m_targetLevel = new ApprovalLevel();
        AdjustmentApprovalCollection m_approvals;
        AdvancedApproval m_advancedApproval;

        [Column("ADJUSTMENTKEY", Key = true)]
        public int AdjustmentKey { get; set; }

        LineItem m_lineItem;

        public IAccount Account { get { return Sub(ref m_account); } }
        public IBillType BillType { get { return Sub(ref m_billType); } set { m_billType = (BillType)value; } }
        public LineItem LineItem { get { return Sub(ref m_lineItem); } }
        public ILineItemSetup AdjustmentTypeSetup { get { return Sub(ref m_typeSetup); } }
        public IEmployee AdjustedBy { get { return Sub(ref m_adjustedBy); } set { m_adjustedBy = (Employee)value; } }
        public IEmployee StatusBy { get { return Sub(ref m_statusBy); } }
        public IAdjustmentReason Reason { get { return Sub(ref m_reason); } set { m_reason = (AdjustmentReason)value; } }
        public IApprovalPriority Priority { get { return Sub(ref m_priority); } set { m_priority = (ApprovalPriority)value; } }

        [Column("LINEITEMKEY")]
        long LineItemKeyColumn { get { return LineItem.LineItemKey; } set { LineItem.LineItemKey = value; } }

        [Column("TRANSACTIONDESIGNATOR")]
        public TransactionDesignator TransactionDesignator { get; set; }

        [Column("PARENTADJUSTMENTKEY")]
        public int ParentAdjustmentKey { get; set; }
        public Comments Comments { get { return m_comments; } }
        public ApprovalLevel ApprovalLevel { get { return m_approvalLevel; } }
        public ApprovalLevel TargetLevel { get { return m_targetLevel; } }
        /// <summary>The adjustment's approval requests: those stored for it, read on first use, and those added since.</summary>
        public AdjustmentApprovalCollection AdustmentApprovals { get { return ApprovalsOf(ref m_approvals); } }

        protected T ApprovalsOf<T>(ref T requests) where T : class, IBusinessObject, IApprovalRequests, new()
        {
            if (requests == null)
            {
                requests = new T { Database = Database, User = User };
                if (AdjustmentKey > 0) requests.LoadFor(AdjustmentKey);
            }
            return requests;
        }

        [Column("ACCOUNTKEY")]
        int AccountKeyColumn { get { return Account.AccountKey; } set { Account.AccountKey = value; } }

        [Column("BILLTYPEKEY")]
        int BillTypeKeyColumn { get { return BillType.BillTypeKey; } set { BillType.BillTypeKey = value; } }

        [Column("LINEITEMSETUPKEY")]
        int TypeSetupKeyColumn { get { return AdjustmentTypeSetup.LineItemSetupKey; } set { AdjustmentTypeSetup.LineItemSetupKey = value; } }

        [Column("AMOUNT")]
        public decimal Amount { get; set; }

        [Column("APPROVALAMOUNT")]
        public decimal ApprovalAmount { get; set; }

        [Column("ADJUSTMENTDATETIME")]
        public DateTime AdjustmentDateTime { get; set; }

        [Column("ADJUSTEDBY")]
        string AdjustedByColumn { get { return AdjustedBy.EmployeeID; } set { AdjustedBy.EmployeeID = value; } }

        [Column("STATUSBY")]
        string StatusByColumn { get { return StatusBy.EmployeeID; } set { StatusBy.EmployeeID = value; } }

        public ApprovalStatus Status { get; set; }

        [Column("STATUS")]
        string StatusColumn { get { return CodeOf(Status); } set { Status = StatusOf(value); } }

        [Column("ISFULLYPAID")]
        public bool IsFullyPaid { get; set; }

        [Column("REASONCODE")]
        string ReasonColumn { get { return Reason.Code; } set { Reason.Code = value; } }

        [Column("PRIORITYCODE")]
        string PriorityColumn { get { return Priority.Code; } set { Priority.Code = value; } }

        [Column("COMMENTS")]
        string CommentsColumn { get { return Comments.Text; } set { Comments.Text = value ?? NullDefault.StringDefault; } }

        [Column("APPROVALLEVELKEY")]
        int ApprovalLevelColumn { get { return ApprovalLevel.ApprovalLevelKey; } set { ApprovalLevel.ApprovalLevelKey = value; } }

        [Column("ISPARENTADJUSTMENT")]
        public bool IsParentAdjustment { get; set; }

        /// <summary>Whether the billing setting turns advanced approval on.</summary>
        public bool IsAdvancedApprovalRequired
        {
            get { return BillingSettings.Get(Database, BillingSettings.AdvancedApproval) == "Y"; }
        }

        /// <summary>Saves the adjustment; a package's parent hands its status on to the adjustments in the package.</summary>
        internal Result UpdateStatus()
        {
            Result result = Update();
            if (result.IsSuccess && IsParentAdjustment)
            {
                Database.Execute("UPDATE " + TableName + " SET STATUS = @p0, STATUSBY = @p1 WHERE PARENTADJUSTMENTKEY = @p2", StatusColumn, StatusByColumn, AdjustmentKey);
            }
            return result;
        }

        /// <summary>Whether the adjustment was put in a package (its parent or one of its children).</summary>
        internal bool IsPackaged { get; set; }

        /// <summary>
        /// The advanced approval of this adjustment (the same one each time), or null when it is off; a packaged
        /// adjustment is always approved by its approval amount.
        /// </summary>
        public IAdvancedApproval GetAdvanceApprovalInstance()
        {
            if (!IsAdvancedApprovalRequired && !IsPackaged) return null;
            return m_advancedApproval ?? (m_advancedApproval = new AdvancedApproval(this));
        }

        /// <summary>Saves the adjustment as a new row; with <paramref name="validate"/>, only when its adjuster is an employee.</summary>
        public Result Add(bool validate)
        {
            if (validate && AdjustedBy.EmployeeID.Length > 0 && AdjustedBy.LoadByID().IsNoDataFound)
            {
                return new Result(this, 1L, ResultSeverity.Error, "No employee has the ID " + AdjustedBy.EmployeeID);
            }
            return base.Add();
        }

        /// <summary>Reads the adjustment again by its key.</summary>
        public Result Load()
        {
            return LoadByKey();
        }

        public Result CopyFrom(IAdjustment other)
        {
            return CopyMapped(other);
        }

        /// <summary>A loaded adjustment also loads its account, bill type, reason, priority and adjuster.</summary>
        public override void Fill(DataRow row)
        {
            base.Fill(row);
            if (Account.AccountKey > 0) Account.LoadByKey();
            if (BillType.BillTypeKey > 0) BillType.LoadByKey();
            if (Reason.Code.Length > 0) Reason.LoadByKey();
            if (Priority.Code.Length > 0) Priority.LoadByKey();
            if (AdjustedBy.EmployeeID.Length > 0) AdjustedBy.LoadByID();
        }
    }

    public interface IDepositAdjustment : IAdjustment
    {
        int DepositAdjustmentKey { get; set; }
        DepositAdjustmentApprovalCollection DepositAdustmentApprovals { get; }
    }

    /// <summary>An adjustment of a deposit (table DEPOSITADJUSTMENT, of the same columns as ADJUSTMENT).</summary>
    [Table("DEPOSITADJUSTMENT")]
    public class DepositAdjustment : Adjustment, IDepositAdjustment
    {
        DepositAdjustmentApprovalCollection m_depositApprovals;

        public int DepositAdjustmentKey { get { return AdjustmentKey; } set { AdjustmentKey = value; } }

        public DepositAdjustmentApprovalCollection DepositAdustmentApprovals { get { return ApprovalsOf(ref m_depositApprovals); } }
    }

    public interface IAdvancedApproval
    {
        Result Submit(bool evaluate);
        Result Add();
    }

    /// <summary>
    /// Advanced approval: the approval amount alone decides the level that must approve, the lowest one
    /// whose approval link for the adjustment type covers it. Up to the first level nobody else approves.
    /// </summary>
    public class AdvancedApproval : IAdvancedApproval
    {
        readonly Adjustment m_adjustment;

        public AdvancedApproval(Adjustment adjustment)
        {
            m_adjustment = adjustment;
        }

        /// <summary>Sets the adjustment's target (and required) approval level from its approval amount.</summary>
        public Result Submit(bool evaluate)
        {
            ApprovalLinkCollection links = new ApprovalLinkCollection { Database = m_adjustment.Database, User = m_adjustment.User };
            links.LineItemSetup = m_adjustment.AdjustmentTypeSetup.LineItemSetupKey;
            Result result = links.SetOrderBy("Amount", Core.Data.OrderByDirection.Asc) + links.Load();
            if (!result.IsSuccess) return result;
            ApprovalLink link = ((IEnumerable<ApprovalLink>)links).FirstOrDefault(l => l.Amount >= Math.Abs(m_adjustment.ApprovalAmount));
            if (link == null && links.Count > 0)
            {
                return new Result(this, 1L, ResultSeverity.Error, "No approval level may approve " + Math.Abs(m_adjustment.ApprovalAmount).ToString("C"));
            }
            int key = link != null ? link.ApprovalLevelSetupKey : NullDefault.IntDefault;
            string name = link != null ? link.ApprovalLevel.Name : NullDefault.StringDefault;
            m_adjustment.TargetLevel.ApprovalLevelKey = m_adjustment.ApprovalLevel.ApprovalLevelKey = key;
            m_adjustment.TargetLevel.ApprovalLevelName = m_adjustment.ApprovalLevel.ApprovalLevelName = name;
            return Result.Success;
        }

        /// <summary>Saves the adjustment: approved when no level above the first must approve it, else pending with its approval requests.</summary>
        public Result Add()
        {
            bool pending = m_adjustment.TargetLevel.ApprovalLevelKey > 1;
            m_adjustment.Status = pending ? ApprovalStatus.PendingApproval : ApprovalStatus.Approved;
            Result result = m_adjustment.Add(true);
            foreach (AdjustmentApproval approval in m_adjustment.AdustmentApprovals.OfType<AdjustmentApproval>())
            {
                if (!pending || !result.IsSuccess) break;
                result += approval.AddFor(m_adjustment);
            }
            return result;
        }
    }

    public interface IAdjustmentApproval
    {
        int AdjustmentApprovalKey { get; set; }
        IAdjustment Adjustment { get; }
        ApprovalStatus Status { get; set; }
        IEmployee SubmittedBy { get; }
        DateTime SubmissionDateTime { get; set; }
        Comments SubmissionComments { get; }
        Comments ApprovalComments { get; }
        Comments RejectionComments { get; }
        Result LoadByKey();
        Result AddAdjustmentApprovalSubmission();
        Result CancelPendingAdjustment();
        IEmployee RejectedBy { get; }
        bool IsDisplayed { get; set; }
        Result ApprovePendingAdjustment();
        Result RejectPendingAdjustment();
        Result DonePendingAdjustment();
        Result ResubmitRejectedAdjustment(string comments);
    }

    /// <summary>A request to approve an adjustment (table ADJUSTMENTAPPROVAL).</summary>
    [Table("ADJUSTMENTAPPROVAL")]
    public class AdjustmentApproval : BillingComponent, IAdjustmentApproval
    {
        Adjustment m_adjustment;
        Employee m_submittedBy;
        readonly Comments m_submissionComments = new Comments();

        public AdjustmentApproval()
        {
            IsDisplayed = true;
        }

        [Column("ADJUSTMENTAPPROVALKEY", Key = true)]
        public int AdjustmentApprovalKey { get; set; }

        public IAdjustment Adjustment
        {
            get
            {
                if (m_adjustment == null) m_adjustment = CreateAdjustment();
                return Sub(ref m_adjustment);
            }
        }

        /// <summary>The adjustment the request is for: an account adjustment here.</summary>
        protected virtual Adjustment CreateAdjustment()
        {
            return new Adjustment();
        }

        [Column("ADJUSTMENTKEY")]
        int AdjustmentKeyColumn { get { return Adjustment.AdjustmentKey; } set { Adjustment.AdjustmentKey = value; } }

        public ApprovalStatus Status { get; set; }

        [Column("STATUS")]
        string StatusColumn { get { return CodeOf(Status); } set { Status = StatusOf(value); } }

        public IEmployee SubmittedBy { get { return Sub(ref m_submittedBy); } }

        [Column("SUBMITTEDBY")]
        string SubmittedByColumn { get { return SubmittedBy.EmployeeID; } set { SubmittedBy.EmployeeID = value; } }

        [Column("SUBMISSIONDATETIME")]
        public DateTime SubmissionDateTime { get; set; }

        public Comments SubmissionComments { get { return m_submissionComments; } }

        [Column("SUBMISSIONCOMMENTS")]
        string SubmissionCommentsColumn { get { return SubmissionComments.Text; } set { SubmissionComments.Text = value ?? NullDefault.StringDefault; } }

        /// <summary>A loaded request also loads its adjustment and submitter.</summary>
        public override void Fill(DataRow row)
        {
            base.Fill(row);
            ((Adjustment)Adjustment).LoadByKey();
            if (SubmittedBy.EmployeeID.Length > 0) SubmittedBy.LoadByID();
            if (RejectedBy.EmployeeID.Length > 0) RejectedBy.LoadByID();
            else RejectedBy.Clear();
        }

        readonly Comments m_approvalComments = new Comments();
        readonly Comments m_rejectionComments = new Comments();

        public Comments ApprovalComments { get { return m_approvalComments; } }
        public Comments RejectionComments { get { return m_rejectionComments; } }

        [Column("APPROVALCOMMENTS")]
        string ApprovalCommentsColumn { get { return ApprovalComments.Text; } set { ApprovalComments.Text = value ?? NullDefault.StringDefault; } }

        [Column("REJECTIONCOMMENTS")]
        string RejectionCommentsColumn { get { return RejectionComments.Text; } set { RejectionComments.Text = value ?? NullDefault.StringDefault; } }

        /// <summary>Whether the submitter has seen the decision (it then leaves the reviewed list).</summary>
        [Column("ISDONE")]
        public bool IsDone { get; set; }

        public Result DonePendingAdjustment()
        {
            IsDone = true;
            return Update();
        }

        [Column("APPROVEDBY")]
        public string ApprovedBy { get; set; }

        [Column("APPROVALDATETIME")]
        public DateTime ApprovalDateTime { get; set; }

        Employee m_rejectedBy;

        public IEmployee RejectedBy { get { return Sub(ref m_rejectedBy); } }

        [Column("REJECTEDBY")]
        string RejectedByColumn { get { return RejectedBy.EmployeeID; } set { RejectedBy.EmployeeID = value; } }

        /// <summary>Whether this is the request shown for its adjustment (a resubmitted one is not).</summary>
        [Column("ISDISPLAYED")]
        public bool IsDisplayed { get; set; }

        /// <summary>Puts a rejected adjustment back in the approval flow: a new request with the comments replaces this one.</summary>
        public Result ResubmitRejectedAdjustment(string comments)
        {
            IsDisplayed = false;
            Result result = Update();
            AdjustmentApproval next = (AdjustmentApproval)Activator.CreateInstance(GetType());
            next.Database = Database;
            next.User = User;
            next.SubmissionComments.Text = comments ?? NullDefault.StringDefault;
            next.IsDisplayed = true;
            if (result.IsSuccess) result += next.AddFor((Adjustment)Adjustment);
            Adjustment.Status = ApprovalStatus.PendingApproval;
            return result.IsSuccess ? result + ((Adjustment)Adjustment).UpdateStatus() : result;
        }

        [Column("REJECTIONDATETIME")]
        public DateTime RejectionDateTime { get; set; }

        /// <summary>Records the decision, who made it and when, on the request and its adjustment.</summary>
        Result Decide(ApprovalStatus decision)
        {
            string employeeID = User.Employee.EmployeeID;
            Status = decision;
            if (decision == ApprovalStatus.Approved)
            {
                ApprovedBy = employeeID;
                ApprovalDateTime = DateTime.Now;
            }
            else
            {
                RejectedBy.EmployeeID = employeeID;
                RejectionDateTime = DateTime.Now;
            }
            Adjustment.Status = decision;
            Adjustment.StatusBy.EmployeeID = employeeID;
            Result result = Update();
            return result.IsSuccess ? result + ((Adjustment)Adjustment).UpdateStatus() : result;
        }

        public Result ApprovePendingAdjustment()
        {
            return Decide(ApprovalStatus.Approved);
        }

        public Result RejectPendingAdjustment()
        {
            return Decide(ApprovalStatus.Rejected);
        }

        /// <summary>Takes the request and its adjustment out of the approval flow.</summary>
        public Result CancelPendingAdjustment()
        {
            Status = ApprovalStatus.Cancelled;
            Adjustment.Status = ApprovalStatus.Cancelled;
            Result result = Update();
            return result.IsSuccess ? result + ((Adjustment)Adjustment).UpdateStatus() : result;
        }

        /// <summary>Saves the request for the saved adjustment; one not yet submitted is submitted now by the user.</summary>
        internal Result AddFor(Adjustment adjustment)
        {
            Adjustment.AdjustmentKey = adjustment.AdjustmentKey;
            if (Status == ApprovalStatus.None)
            {
                Status = ApprovalStatus.Submitted;
                SubmittedBy.EmployeeID = User.Employee.EmployeeID;
                SubmissionDateTime = DateTime.Now;
            }
            return Add();
        }

        /// <summary>Saves the pending adjustment and this request for its approval.</summary>
        public Result AddAdjustmentApprovalSubmission()
        {
            Result result = Adjustment.Add(true);
            if (result.IsSuccess)
            {
                result += Add();
            }
            return result;
        }
    }

    public interface IDepositAdjustmentApproval : IAdjustmentApproval
    {
        int DepositAdjustmentApprovalKey { get; set; }
        IDepositAdjustment DepositAdjustment { get; }
        Result CancelPendingDepositAdjustment();
        Result ApprovePendingDepositAdjustment();
        Result RejectPendingDepositAdjustment();
        Result DonePendingDepositAdjustment();
        Result ResubmitRejectedDepositAdjustment(string comments);
    }

    /// <summary>A request to approve a deposit adjustment (table DEPOSITADJUSTMENTAPPROVAL, of the same columns as ADJUSTMENTAPPROVAL).</summary>
    [Table("DEPOSITADJUSTMENTAPPROVAL")]
    public class DepositAdjustmentApproval : AdjustmentApproval, IDepositAdjustmentApproval
    {
        public int DepositAdjustmentApprovalKey { get { return AdjustmentApprovalKey; } set { AdjustmentApprovalKey = value; } }

        public IDepositAdjustment DepositAdjustment { get { return (IDepositAdjustment)Adjustment; } }

        protected override Adjustment CreateAdjustment()
        {
            return new DepositAdjustment();
        }

        public Result CancelPendingDepositAdjustment()
        {
            return CancelPendingAdjustment();
        }

        public Result ApprovePendingDepositAdjustment()
        {
            return ApprovePendingAdjustment();
        }

        public Result RejectPendingDepositAdjustment()
        {
            return RejectPendingAdjustment();
        }

        public Result DonePendingDepositAdjustment()
        {
            return DonePendingAdjustment();
        }

        public Result ResubmitRejectedDepositAdjustment(string comments)
        {
            return ResubmitRejectedAdjustment(comments);
        }
    }

    /// <summary>The approval requests of one adjustment.</summary>
    public interface IApprovalRequests
    {
        Result LoadFor(int adjustmentKey);
    }

    public interface IAdjustmentApprovalCollection : IComponentCollection
    {
        Result GetApprovalAmount(int lineItemSetupKey, int approvalLevelSetupKey, ref decimal amount);
    }

    /// <summary>Approval requests of one kind; the amounts their reviewers may approve.</summary>
    public abstract class ApprovalRequestCollection<T> : BusinessCollection<T>, IComponentCollection, IApprovalRequests where T : AdjustmentApproval, new()
    {
        /// <summary>The amount the level may approve for the adjustment type (its approval link); untouched when there is none.</summary>
        public Result GetApprovalAmount(int lineItemSetupKey, int approvalLevelSetupKey, ref decimal amount)
        {
            object limit = Database.Scalar("SELECT AMOUNT FROM APPROVALLINK WHERE LINEITEMSETUPKEY = @p0 AND APPROVALLEVELSETUPKEY = @p1", lineItemSetupKey, approvalLevelSetupKey);
            if (limit != null) amount = Converter.ConvertToDecimal(limit);
            return Result.Success;
        }

        /// <summary>The requests of the adjustment, oldest first.</summary>
        public Result LoadFor(int adjustmentKey)
        {
            Result result = SetOrderBy("AdjustmentApprovalKey", Core.Data.OrderByDirection.Asc);
            return result + LoadWhere("ADJUSTMENTKEY = @p0", adjustmentKey);
        }

        /// <summary>Adds a request that is not saved yet.</summary>
        public Result Add(IAdjustmentApproval approval)
        {
            AddItem((T)approval);
            return Result.Success;
        }
    }

    public class AdjustmentApprovalCollection : ApprovalRequestCollection<AdjustmentApproval>, IAdjustmentApprovalCollection
    {
    }

    public interface IDepositAdjustmentApprovalCollection : IComponentCollection
    {
        Result GetApprovalAmount(int lineItemSetupKey, int approvalLevelSetupKey, ref decimal amount);
    }

    public class DepositAdjustmentApprovalCollection : ApprovalRequestCollection<DepositAdjustmentApproval>, IDepositAdjustmentApprovalCollection
    {
    }

    public interface IAdjustmentCollection : IEnumerable
    {
        int Count { get; }
        Result Add(IAdjustment adjustment);
        Result AddAdjustmentPackage(bool evaluate);
        Result AddValidatedPackage();
    }

    /// <summary>Adjustments kept together: a package's parent and children.</summary>
    public class AdjustmentCollection : IAdjustmentCollection, IBusinessObject
    {
        readonly List<IAdjustment> m_items = new List<IAdjustment>();

        public Welririx.Core.Data.Database Database { get; set; }
        public Welririx.Core.AccessControl.WelririxUser User { get; set; }

        public int Count { get { return m_items.Count; } }

        public Result Add(IAdjustment adjustment)
        {
            ((Adjustment)adjustment).IsPackaged = true;
            m_items.Add(adjustment);
            return Result.Success;
        }

        IAdjustment Parent { get { return m_items.FirstOrDefault(a => a.IsParentAdjustment); } }
        IEnumerable<IAdjustment> Children { get { return m_items.Where(a => !a.IsParentAdjustment); } }

        /// <summary>
        /// Readies a package for approval: the parent carries the total of its children and, as approval
        /// amount, the total of their amounts without sign; the children take the parent's account, bill
        /// type, reason, priority, adjuster and date. With evaluate, the parent's approval level is worked out.
        /// </summary>
        public Result AddAdjustmentPackage(bool evaluate)
        {
            IAdjustment parent = Parent;
            if (parent == null) return new Result(this, 1L, ResultSeverity.Error, "The package has no parent adjustment");
            parent.Amount = Children.Sum(c => c.Amount);
            parent.ApprovalAmount = Children.Sum(c => Math.Abs(c.Amount));
            foreach (IAdjustment child in Children)
            {
                child.Account.AccountKey = parent.Account.AccountKey;
                child.BillType.BillTypeKey = parent.BillType.BillTypeKey;
                child.Reason.Code = parent.Reason.Code;
                child.Priority.Code = parent.Priority.Code;
                child.AdjustedBy.EmployeeID = parent.AdjustedBy.EmployeeID;
                child.AdjustmentDateTime = parent.AdjustmentDateTime;
                child.ApprovalAmount = Math.Abs(child.Amount);
            }
            IAdvancedApproval approval = evaluate ? parent.GetAdvanceApprovalInstance() : null;
            return approval != null ? approval.Submit(true) : Result.Success;
        }

        /// <summary>
        /// Saves the package: the parent as its advanced approval decides (approved, or pending with its approval
        /// requests), then each child under it with the parent's status.
        /// </summary>
        public Result AddValidatedPackage()
        {
            Adjustment parent = (Adjustment)Parent;
            Result result = parent.GetAdvanceApprovalInstance().Add();
            foreach (Adjustment child in Children.OfType<Adjustment>())
            {
                if (!result.IsSuccess) break;
                child.ParentAdjustmentKey = parent.AdjustmentKey;
                child.Status = parent.Status;
                result += child.Add(true);
            }
            return result;
        }

        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
    }
}
