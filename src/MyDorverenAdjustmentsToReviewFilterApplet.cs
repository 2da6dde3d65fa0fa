/*
 * Filter applet for adjustments awaiting review, with adjustment type, priority and billing cycle
 * boxes. These use "AdjToReview" preference keys and load and save through the base helpers. The
 * view key holds the same string as the submitted applet's, so both applets read and write one
 * stored drop-down value.
 */
using System.Collections.Generic;
using Welririx.Core.Business;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public class MyDorverenAdjustmentsToReviewFilterApplet : MyDorverenAdjustmentsFilterBaseApplet
    {
        /// <summary>
        /// Holds "AdjustmentsSubmittedPreferenceView", the same value as the submitted filter
        /// applet's view key.
        /// </summary>
        public static string AdjustmentsToReviewPreferenceView = "AdjustmentsSubmittedPreferenceView";
        public static string AdjustmentType = "MyWelririxAdjToReviewAdjustmentType";
        public static string Priority = "MyWelririxAdjToReviewPriority";
        public static string BillingCycle = "MyWelririxAdjToReviewBillingCycle";

        #region Methods
        public override string PreferenceView
        {
            get { return AdjustmentsToReviewPreferenceView; }
        }

        protected override Result InitialLoad()
        {
            this.InitialLoadEditBox("ebAdjustmentType", AdjustmentType);
            this.InitialLoadEditBox("ebPriority", Priority);
            this.InitialLoadEditBox("ebBillingCycle", BillingCycle);
            return base.InitialLoad();
        }

        /// <summary>
        /// Saves the three boxes before the base method adds the view drop-down.
        /// </summary>
        public override Result StorePreferences(Dictionary<string, object> prefs)
        {
            StorePreferenceForControl(prefs, "ebAdjustmentType", AdjustmentType);
            StorePreferenceForControl(prefs, "ebPriority", Priority);
            StorePreferenceForControl(prefs, "ebBillingCycle", BillingCycle);
            return base.StorePreferences(prefs);
        }

        #endregion
 
    }
}
