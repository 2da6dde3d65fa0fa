/*
 * Two lookup popups for the billing screens, one for bill types and one for line-item setups. Each
 * adds a search component under a fixed ID in SetDefaultValues, and InitView later fetches it by
 * that ID to store the code typed by the user. InitView then opens the page, and InitialLoad runs
 * PerformSearch at once, so the popup shows results as soon as it opens. PerformSearch builds a
 * condition collection and hands it to the base search.
 */
using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Search;

namespace Welririx.Billing
{
    /// <summary>Bill type lookup: the active bill types whose code starts with the one typed; closes with the chosen row.</summary>
    public class TransactionLookupBillTypePopupApplet : SearchApplet
    {
        /// <summary>
        /// The ID the bill-type component is added under in SetDefaultValues and fetched by in
        /// InitView.
        /// </summary>
        const string m_OBJ_BillType = "BillType";

        protected override string PageUrl { get { return PagePath + "/TransactionLookupBillTypePopup.ascx"; } }

        protected override Result SetDefaultValues()
        {
            Result result = base.SetDefaultValues();
            if (result.IsSuccess)
            {
                result += CompList.Add("Welririx.Billing.BillType", m_OBJ_BillType);
            }
            return result;
        }

        /// <summary>
        /// A null code is stored as NullDefault.StringDefault. The true argument opens the page
        /// modally, the same position the line-item overload fills with its modal flag.
        /// </summary>
        public Result InitView(string billType)
        {
            ((IBillType)CompList.GetByID(m_OBJ_BillType)).BillType = billType ?? NullDefault.StringDefault;
            return InitView(true, false, PageUrl);
        }

        protected override Result InitialLoad()
        {
            // The search runs in the initial load, so results appear without a further action; its
            // result is added to the base load's result.
            return base.InitialLoad() + PerformSearch();
        }

        /// <summary>
        /// Because this is declared with new, it only hides the base method: a call through a
        /// SearchApplet reference runs the base search without this status filter.
        /// </summary>
        public new Result PerformSearch()
        {
            // The only condition is Status equal to "ACTIVE", so inactive bill types never appear.
            DBOperativeCollection where = new DBOperativeCollection();
            where.Add(new IDOperativeByCommonID("Billing", "BillType.Status", ComparisonOperator.Equal, "ACTIVE"));
            return PerformSearch(where, false);
        }
    }

    /// <summary>
    /// Line-item setup lookup: the setups of one kind whose code starts with the one typed, limited to the
    /// keys given (a bill type's adjustment types) and, when asked, to the effective ones.
    /// </summary>
    public class LineItemSearchApplet : SearchApplet
    {
        const string m_OBJ_LineItemSetup = "LineItemSetup";
        /// <summary>
        /// These state names carry InitView's filters to PerformSearch, which runs in InitialLoad
        /// and reads them back from state.
        /// </summary>
        const string m_STATE_TypeIndicator = "TypeIndicator";
        const string m_STATE_Keys = "Keys";
        const string m_STATE_EffectiveOnly = "EffectiveOnly";

        protected override string PageUrl { get { return PagePath + "/LineItemSearch.ascx"; } }

        protected override Result SetDefaultValues()
        {
            Result result = base.SetDefaultValues();
            if (result.IsSuccess)
            {
                result += CompList.Add("Welririx.Billing.LineItemSetup", m_OBJ_LineItemSetup);
            }
            return result;
        }

        /// <summary>
        /// Passes null keys, so the search is not limited to any keys, and opens the page modally.
        /// </summary>
        public Result InitView(LineItemSetupTypeIndicator typeIndicator, string code, bool effectiveOnly)
        {
            return InitView(typeIndicator, code, effectiveOnly, null, null, true);
        }

        public Result InitView(LineItemSetupTypeIndicator typeIndicator, string code, bool effectiveOnly, string billingFamily, ArrayList lineItemSetupKeys, bool modal)
        {
            // All three values are saved before InitView opens the page, because PerformSearch
            // reads them back, and the effective flag is unboxed with a cast that needs a saved
            // bool.
            SaveStateValue(m_STATE_TypeIndicator, typeIndicator);
            SaveStateValue(m_STATE_Keys, lineItemSetupKeys);
            SaveStateValue(m_STATE_EffectiveOnly, effectiveOnly);
            ((ILineItemSetup)CompList.GetByID(m_OBJ_LineItemSetup)).Code = code ?? NullDefault.StringDefault;
            return InitView(modal, false, PageUrl);
        }

        protected override Result InitialLoad()
        {
            return base.InitialLoad() + PerformSearch();
        }

        public new Result PerformSearch()
        {
            DBOperativeCollection where = new DBOperativeCollection();
            where.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.TypeIndicator", ComparisonOperator.Equal, GetStateValue(m_STATE_TypeIndicator)));
            // When no list was saved (null keys), the key condition is left out entirely.
            ArrayList keys = GetStateValue(m_STATE_Keys) as ArrayList;
            if (keys != null)
            {
                DBOperativeCollection anyKey = new DBOperativeCollection();
                // The -1 condition keeps the OR group from being empty when the list is. For keys
                // {5, 9} the group is key = -1 OR key = 5 OR key = 9, joined to the type
                // condition.
                anyKey.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.LineItemSetupKey", ComparisonOperator.Equal, -1));
                foreach (object key in keys)
                {
                    anyKey.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.LineItemSetupKey", ComparisonOperator.Equal, key));
                }
                where.Add(new IDOpNestCollection(anyKey, Concatinator.OR, Concatinator.AND));
            }
            if ((bool)GetStateValue(m_STATE_EffectiveOnly))
            {
                // A setup counts as effective when it has no effective date or the date is on or
                // before today's server date, so a setup dated tomorrow is left out.
                DBOperativeCollection effective = new DBOperativeCollection();
                effective.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.EffectiveDate", ComparisonOperator.IsNull, "null"));
                effective.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.EffectiveDate", ComparisonOperator.LessThanEqual, ServerApplication.GetDateToday()));
                where.Add(new IDOpNestCollection(effective, Concatinator.OR, Concatinator.AND));
            }
            return PerformSearch(where, false);
        }
    }
}
