/*
 * Filter applet for submitted adjustments, adding adjustment type, priority and billing cycle
 * boxes. Each box loads from and saves to its own preference key through the base helpers. The
 * billing cycle box is filled before the base InitialLoad may hide it for unlicensed users.
 */
using System.Collections.Generic;
using Welririx.Core.Business;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public class MyDorverenAdjustmentsSubmittedFilterApplet : MyDorverenAdjustmentsFilterBaseApplet
    {
        /// <summary>
        /// Preference keys for the view drop-down and the three filter boxes; they carry the
        /// "AdjSub" prefix.
        /// </summary>
        public static string AdjustmentsSubmittedPreferenceView = "AdjustmentsSubmittedPreferenceView";
        public static string AdjustmentType = "MyWelririxAdjSubAdjustmentType";
        public static string Priority = "MyWelririxAdjSubPriority";
        public static string BillingCycle = "MyWelririxAdjSubBillingCycle";

        public override string PreferenceView
        {
            get { return AdjustmentsSubmittedPreferenceView; }
        }

        protected override Result InitialLoad()
        {
            this.InitialLoadEditBox("ebAdjustmentType", AdjustmentType);
            this.InitialLoadEditBox("ebPriority", Priority);
            this.InitialLoadEditBox("ebBillingCycle", BillingCycle);
            return base.InitialLoad();
        }

        /// <summary>
        /// Stores each box under its key, and then the base adds the drop-down value.
        /// </summary>
        public override Result StorePreferences(Dictionary<string, object> prefs)
        {
            StorePreferenceForControl(prefs, "ebAdjustmentType", MyDorverenAdjustmentsSubmittedFilterApplet.AdjustmentType);
            StorePreferenceForControl(prefs, "ebPriority", MyDorverenAdjustmentsSubmittedFilterApplet.Priority);
            StorePreferenceForControl(prefs, "ebBillingCycle", MyDorverenAdjustmentsSubmittedFilterApplet.BillingCycle);
            return base.StorePreferences(prefs);
        }
    }
}
