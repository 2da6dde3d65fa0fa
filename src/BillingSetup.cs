/*
 * Maps billing tables to components through Table and Column attributes, and loads sets of them
 * with parameterised LoadWhere filters. Several members read the database as a side effect:
 * setting LineItemSetup's key, reading BillType.BillTypeLineItemSetups and reading
 * ApprovalLink.ApprovalLevel. Database and User must therefore be assigned before those members
 * are touched. Approval is checked in two ways. LineItemSetup.CheckForApproval compares an amount
 * with the type's link at the lowest approval level, while ApprovalLinkCollection.CheckMaxAmount
 * compares it with the largest link of any level. The CopyFrom methods all hand their work to the
 * base CopyMapped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
    /// <summary>Kinds of line-item setups; adjustment types are line-item setups of kind Adjustment.</summary>
    public enum LineItemSetupTypeIndicator
    {
        None = 0,
        /// <summary>
        /// AdjustmentSetup and Adjustments are aliases with the same value 3, so all three names
        /// compare equal and are stored as 3 in TYPEINDICATOR.
        /// </summary>
        Adjustment = 3,
        AdjustmentSetup = Adjustment,
        Adjustments = Adjustment
    }

    /// <summary>The designations of line-item setups; each shows as its code.</summary>
    public sealed class AdjustmentDesignation
    {
        /// <summary>
        /// The constructor is private, so these two are the only instances. SetAmountSign compares
        /// a setup's Designation text with their codes, "CR" and "DR".
        /// </summary>
        public static readonly AdjustmentDesignation Credit = new AdjustmentDesignation("CR");
        public static readonly AdjustmentDesignation Debit = new AdjustmentDesignation("DR");

        readonly string m_code;

        AdjustmentDesignation(string code)
        {
            m_code = code;
        }

        public override string ToString()
        {
            return m_code;
        }
    }

    /// <summary>Result codes of the billing components.</summary>
    public static class BillingSubsystem
    {
        public static class ErrorCodes
        {
            /// <summary>
            /// ENTITYNOTFOUND (7102) is the code CheckMaxAmount returns, with NoDataFound severity,
            /// when an adjustment type has no links.
            /// </summary>
            public static class APPROVALLINKNOTFOUND
            {
                /// <summary>No approval link component could be made.</summary>
                public const long COMPONENTNOTFOUND = 7101L;
                /// <summary>The adjustment type has no approval links.</summary>
                public const long ENTITYNOTFOUND = 7102L;
            }
        }
    }

    /// <summary>Billing settings (table BILLINGSETTING, name to value).</summary>
    public static class BillingSettings
    {
        /// <summary>Setting that turns advanced approval on ("Y").</summary>
        public const string AdvancedApproval = "AdvancedApproval";

        public static string Get(Database database, string name)
        {
            return Converter.CastToString(database.Scalar("SELECT VALUE FROM BILLINGSETTING WHERE NAME = @p0", name));
        }
    }

    public interface IAccount
    {
        int AccountKey { get; set; }
        string Number { get; set; }
        string Name { get; set; }
        Result LoadByKey();
        Result CopyFrom(IAccount other);
    }

    [Table("ACCOUNT")]
    public class Account : BusinessComponent, IAccount
    {
        [Column("ACCOUNTKEY", Key = true)]
        public int AccountKey { get; set; }

        [Column("ACCOUNTNUMBER")]
        public string Number { get; set; }

        [Column("NAME")]
        public string Name { get; set; }

        [Column("BILLINGCYCLE")]
        public string BillingCycle { get; set; }

        /// <summary>
        /// Copies the mapped column values from the other account through the base CopyMapped.
        /// </summary>
        public Result CopyFrom(IAccount other)
        {
            return CopyMapped(other);
        }
    }

    public interface ILineItemSetup
    {
        int LineItemSetupKey { get; set; }
        string Code { get; set; }
        string Description { get; set; }
        string Designation { get; set; }
        LineItemSetupTypeIndicator TypeIndicator { get; set; }
        Result LoadByKey();
        Result Load<T>(System.Linq.Expressions.Expression<Func<T, bool>> condition);
        Result CopyFrom(ILineItemSetup other);
        Result CheckForApproval(decimal amount, ref bool approved);
        Result SetAmountSign(ref decimal amount);
    }

    /// <summary>A line-item setup; setting its key loads the rest of it.</summary>
    [Table("LINEITEMSETUP")]
    public class LineItemSetup : BusinessComponent, ILineItemSetup
    {
        /// <summary>
        /// Backing field for the key, so the setter can tell a real change from assigning the same
        /// value again.
        /// </summary>
        int m_key;

        [Column("LINEITEMSETUPKEY", Key = true)]
        public int LineItemSetupKey
        {
            get { return m_key; }
            set
            {
                // Loads only when the key changes to a positive value, while Filling is not set,
                // and with a Database attached. Setting 5 twice loads once, and setting 0 stores
                // the key without any read.
                bool changed = value != m_key;
                m_key = value;
                if (changed && value > 0 && !Filling && Database != null) LoadByKey();
            }
        }

        [Column("LINEITEM")]
        public string Code { get; set; }

        [Column("DESCRIPTION")]
        public string Description { get; set; }

        [Column("DESIGNATION")]
        public string Designation { get; set; }

        [Column("TYPEINDICATOR")]
        public LineItemSetupTypeIndicator TypeIndicator { get; set; }

        [Column("EFFECTIVEDATE")]
        public DateTime EffectiveDate { get; set; }

        [Column("EXPIREDATE")]
        public DateTime ExpireDate { get; set; }

        [Column("ISTAXABLE")]
        public bool IsTaxable { get; set; }

        [Column("PAYORDER")]
        public int PayOrder { get; set; }

        public Result CopyFrom(ILineItemSetup other)
        {
            return CopyMapped(other);
        }

        /// <summary>
        /// An amount needs no approval when it is within this type's approval link at the lowest approval
        /// level (the adjuster's own).
        /// </summary>
        public Result CheckForApproval(decimal amount, ref bool approved)
        {
            // Reads this type's link amount at the level with the smallest LEVELORDER across the
            // whole of APPROVALLEVELSETUP.
            object limit = Database.Scalar(
                "SELECT L.AMOUNT FROM APPROVALLINK L JOIN APPROVALLEVELSETUP S ON S.APPROVALLEVELSETUPKEY = L.APPROVALLEVELSETUPKEY " +
                "WHERE L.LINEITEMSETUPKEY = @p0 AND S.LEVELORDER = (SELECT MIN(LEVELORDER) FROM APPROVALLEVELSETUP)", LineItemSetupKey);
            // With a limit of 100, an amount of -80 is approved and -150 is not. A type with no
            // link at that level is never approved here. The method returns Success either way.
            approved = limit != null && Math.Abs(amount) <= Converter.ConvertToDecimal(limit);
            return Result.Success;
        }

        /// <summary>Credit types make the amount negative, debit types positive; others leave it.</summary>
        public Result SetAmountSign(ref decimal amount)
        {
            // The comparison is exact and case-sensitive. With "CR", both 25 and -25 become -25.
            // With "DR", both become 25.
            if (Designation == AdjustmentDesignation.Credit.ToString()) amount = -Math.Abs(amount);
            else if (Designation == AdjustmentDesignation.Debit.ToString()) amount = Math.Abs(amount);
            return Result.Success;
        }
    }

    public interface ILineItemSetupCollection : System.Collections.IEnumerable
    {
        int Count { get; }
        object this[int index] { get; }
        Result Load(DBOperativeCollection where);
        Result Load(DBOperativeCollection where, DBOperativeCollection orderBy);
        Result LoadAdjustmentTypeLineItemSetup();
        Result GetLineItemSetup(string code, string status, LineItemSetupTypeIndicator typeIndicator);
    }

    public class LineItemSetupCollection : BusinessCollection<LineItemSetup>, ILineItemSetupCollection
    {
        /// <summary>
        /// Explicit interface indexer that returns the typed element boxed as object.
        /// </summary>
        object ILineItemSetupCollection.this[int index] { get { return this[index]; } }

        /// <summary>Every adjustment type.</summary>
        public Result LoadAdjustmentTypeLineItemSetup()
        {
            // Filters on the stored integer 3.
            return LoadWhere("TYPEINDICATOR = @p0", (int)LineItemSetupTypeIndicator.Adjustment);
        }

        /// <summary>The setups of the kind with the code (any when empty); "ACTIVE" keeps the effective ones.</summary>
        public Result GetLineItemSetup(string code, string status, LineItemSetupTypeIndicator typeIndicator)
        {
            // Today's date goes to the query as yyyy-MM-dd text in parameter @p2.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // A null code becomes "", and @p1 = '' then matches every code. Otherwise codes match
            // case-insensitively through UPPER. Only a status of exactly "ACTIVE" adds the date
            // window, with NULL dates treated as open. A setup that expires today is excluded; one
            // that expires tomorrow and took effect today is included.
            return LoadWhere("TYPEINDICATOR = @p0 AND (@p1 = '' OR UPPER(LINEITEM) = UPPER(@p1))"
                + (status == "ACTIVE" ? " AND (EFFECTIVEDATE IS NULL OR EFFECTIVEDATE <= @p2) AND (EXPIREDATE IS NULL OR EXPIREDATE > @p2)" : ""),
                (int)typeIndicator, code ?? "", today);
        }
    }

    public interface IBillTypeLineItemSetup
    {
        ILineItemSetup LineItemSetup { get; }
    }

    /// <summary>An adjustment type that belongs to a bill type (table BILLTYPELINEITEMSETUP).</summary>
    public class BillTypeLineItemSetup : IBillTypeLineItemSetup
    {
        /// <summary>
        /// Wraps the given setup as it is; nothing is loaded here.
        /// </summary>
        public BillTypeLineItemSetup(ILineItemSetup setup)
        {
            LineItemSetup = setup;
        }

        public ILineItemSetup LineItemSetup { get; private set; }
    }

    public interface IBillType
    {
        int BillTypeKey { get; set; }
        string BillType { get; set; }
        string Description { get; set; }
        string BillingFamily { get; set; }
        List<IBillTypeLineItemSetup> BillTypeLineItemSetups { get; }
        Result Clear();
        Result LoadByKey();
        Result Load<T>(System.Linq.Expressions.Expression<Func<T, bool>> condition);
        Result CopyFrom(IBillType other);
    }

    [Table("BILLTYPE")]
    public class BillType : BusinessComponent, IBillType
    {
        [Column("BILLTYPEKEY", Key = true)]
        public int BillTypeKey { get; set; }

        /// <summary>The bill type's code.</summary>
        [Column("BILLTYPE")]
        string IBillType.BillType { get; set; }

        [Column("DESCRIPTION")]
        public string Description { get; set; }

        [Column("STATUS")]
        public string Status { get; set; }

        [Column("BILLINGFAMILY")]
        public string BillingFamily { get; set; }

        /// <summary>The line-item setups of the bill type with the current key, read when asked for.</summary>
        public List<IBillTypeLineItemSetup> BillTypeLineItemSetups
        {
            get
            {
                // Each read runs a new query, ordered by setup key. In the initializer, Database
                // and User are assigned before LineItemSetupKey, so the key setter can load each
                // setup. That costs one further query per row.
                return Database.Query("SELECT LINEITEMSETUPKEY FROM BILLTYPELINEITEMSETUP WHERE BILLTYPEKEY = @p0 ORDER BY LINEITEMSETUPKEY", BillTypeKey).Rows
                    .Cast<DataRow>()
                    .Select(r => (IBillTypeLineItemSetup)new BillTypeLineItemSetup(new LineItemSetup { Database = Database, User = User, LineItemSetupKey = Converter.CastToInt(r[0]) }))
                    .ToList();
            }
        }

        public Result CopyFrom(IBillType other)
        {
            return CopyMapped(other);
        }
    }

    public interface IBillTypeCollection
    {
        int Count { get; }
        object this[int index] { get; }
        Result LoadBillTypes(string billType, string status);
    }

    public class BillTypeCollection : BusinessCollection<BillType>, IBillTypeCollection
    {
        object IBillTypeCollection.this[int index] { get { return this[index]; } }

        /// <summary>The bill types with that code (any case) and status.</summary>
        public Result LoadBillTypes(string billType, string status)
        {
            // The code matches in any case through UPPER, while the status must match exactly.
            return LoadWhere("UPPER(BILLTYPE) = UPPER(@p0) AND STATUS = @p1", billType, status);
        }
    }

    public interface IApprovalLink
    {
        decimal Amount { get; }
        IApprovalLevelSetup ApprovalLevel { get; }
    }

    /// <summary>The most an approval level may approve for an adjustment type.</summary>
    [Table("APPROVALLINK")]
    public class ApprovalLink : BusinessComponent, IApprovalLink
    {
        [Column("APPROVALLINKKEY", Key = true)]
        public int ApprovalLinkKey { get; set; }

        [Column("LINEITEMSETUPKEY")]
        public int LineItemSetupKey { get; set; }

        [Column("APPROVALLEVELSETUPKEY")]
        public int ApprovalLevelSetupKey { get; set; }

        [Column("AMOUNT")]
        public decimal Amount { get; set; }

        public IApprovalLevelSetup ApprovalLevel
        {
            get
            {
                // A new level is built and loaded on every read. It is returned whatever LoadByKey
                // reports, so for an unknown key it carries only that key.
                ApprovalLevelSetup level = new ApprovalLevelSetup { Database = Database, User = User, ApprovalLevelSetupKey = ApprovalLevelSetupKey };
                level.LoadByKey();
                return level;
            }
        }
    }

    public interface IApprovalLinkCollection : IEnumerable<IApprovalLink>
    {
        int LineItemSetup { set; }
        Result SetOrderBy(string propertyName, OrderByDirection direction);
        Result Load();
        Result CheckMaxAmount(decimal amount, ref bool approved);
    }

    public class ApprovalLinkCollection : BusinessCollection<ApprovalLink>, IApprovalLinkCollection
    {
        /// <summary>
        /// Stays 0 until the write-only LineItemSetup property is set. Load filters on this value,
        /// so it must be set before Load or CheckMaxAmount.
        /// </summary>
        int m_lineItemSetup;

        /// <summary>The adjustment type whose links load.</summary>
        public int LineItemSetup { set { m_lineItemSetup = value; } }

        public override Result Load()
        {
            return LoadWhere("LINEITEMSETUPKEY = @p0", m_lineItemSetup);
        }

        IEnumerator<IApprovalLink> IEnumerable<IApprovalLink>.GetEnumerator()
        {
            // Exposes the loaded links as IApprovalLink by casting each element in turn.
            return ((IEnumerable<ApprovalLink>)this).Select(link => (IApprovalLink)link).GetEnumerator();
        }

        /// <summary>
        /// Whether some approval level may approve the amount. A type without links gives the
        /// ENTITYNOTFOUND code, still a success, with approved set.
        /// </summary>
        public Result CheckMaxAmount(decimal amount, ref bool approved)
        {
            Result result = Load();
            // No-data is checked before success. This keeps Max off an empty set, since
            // Enumerable.Max throws on an empty sequence of decimals.
            if (result.IsNoDataFound)
            {
                approved = true;
                return new Result(this, BillingSubsystem.ErrorCodes.APPROVALLINKNOTFOUND.ENTITYNOTFOUND, ResultSeverity.NoDataFound, "No approval links for the adjustment type");
            }
            if (result.IsSuccess)
            {
                // With links of 100 and 500, an amount of -400 is approved and -600 is not. For
                // any other failed load, approved keeps its incoming value and the load's result
                // is returned.
                approved = Math.Abs(amount) <= ((IEnumerable<ApprovalLink>)this).Max(link => link.Amount);
            }
            return result;
        }
    }

    public interface IAdjustmentReason
    {
        string Code { get; set; }
        string Description { get; set; }
        Result LoadByID();
        Result LoadByKey();
        Result CopyFrom(IAdjustmentReason other);
    }

    /// <summary>A lookup row of a code, which is its key, and a description.</summary>
    public abstract class CodeLookup : BusinessComponent
    {
        /// <summary>
        /// Code is the key column. LoadByID looks it up case-insensitively.
        /// </summary>
        [Column("CODE", Key = true)]
        public string Code { get; set; }

        [Column("DESCRIPTION")]
        public string Description { get; set; }

        /// <summary>Loads the row by its code, in any case.</summary>
        public Result LoadByID()
        {
            // UPPER on both sides, so "cr" finds a row stored as "CR".
            return LoadWhere("UPPER(CODE) = UPPER(@p0)", Code);
        }
    }

    [Table("ADJUSTMENTREASON")]
    public class AdjustmentReason : CodeLookup, IAdjustmentReason
    {
        public Result CopyFrom(IAdjustmentReason other)
        {
            return CopyMapped(other);
        }
    }

    public interface IApprovalPriority
    {
        string Code { get; set; }
        string Description { get; set; }
        Result LoadByID();
        Result LoadByKey();
    }

    /// <summary>
    /// Adds only its table mapping; Code, Description and LoadByID come from CodeLookup.
    /// </summary>
    [Table("APPROVALPRIORITY")]
    public class ApprovalPriority : CodeLookup, IApprovalPriority
    {
    }
}
