/*
 * Filter applet for reviewed adjustments that adds an approval-amount range of two edit boxes. The
 * boxes load and save through the base helpers under their own preference keys. OnValidate rejects
 * a range whose lower bound is not below its upper bound.
 */
using System.Collections.Generic;
using Welririx.Core.Business;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;


namespace Welririx.Billing
{
    public class MyDorverenAdjustmentsReviewedFilterApplet : MyDorverenAdjustmentsFilterBaseApplet
    {
        /// <summary>
        /// Preference keys; the first is returned as PreferenceView, and the other two hold the
        /// range bounds.
        /// </summary>
        public static string AdjustmentsReviewedPreferenceView = "AdjustmentsReviewedPreferenceView";
        public static string ApprovalAmtFrom = "MyWelririxAdjReviewedApprovalAmtFrom";
        public static string ApprovalAmtTo = "MyWelririxAdjReviewedApprovalAmtTo";
        #region Methods
        public override string PreferenceView
        {
            get { return AdjustmentsReviewedPreferenceView; }
        }

        /// <summary>
        /// Fills the range boxes before calling base, which loads the drop-down and may hide the
        /// billing cycle box.
        /// </summary>
        protected override Result InitialLoad()
        {
            this.InitialLoadEditBox("ebApprovalAmtFrom", ApprovalAmtFrom);
            this.InitialLoadEditBox("ebApprovalAmtTo", ApprovalAmtTo);
            return base.InitialLoad();
        }

        protected override string PageUrl
        {
            get { return this.PagePath + "/MyDorverenAdjustmentsReviewedFilterApplet.ascx"; }
        }

        /// <summary>
        /// When the unsaved dictionary holds any entry, the bounds are read from it instead of the
        /// controls, so both range keys must then be present or the indexer throws.
        /// </summary>
        public override Result OnValidate()
        {
            Result res = Result.Success;
            decimal fromAmt, toAmt;
            if (_tempPreferences != null && _tempPreferences.Count > 0)
            {
                fromAmt = Converter.ConvertToDecimal(_tempPreferences[ApprovalAmtFrom]);
                toAmt = Converter.ConvertToDecimal(_tempPreferences[ApprovalAmtTo]);
            }
            else
            {
                fromAmt = Converter.ConvertToDecimal(this.GetControlValContaining("ebApprovalAmtFrom"));
                toAmt = Converter.ConvertToDecimal(this.GetControlValContaining("ebApprovalAmtTo"));
            }
            // NullDefault.DecimalDefault marks an empty bound, and the check applies only when
            // both are set: 100 to 100 fails, 50 to 100 passes, and a blank bound always passes.
            if(fromAmt != NullDefault.DecimalDefault && toAmt != NullDefault.DecimalDefault &&
                fromAmt >= toAmt)
            {
                // The "InvalidRange" message is loaded from the resources of another applet type.
                return new Result(0, ResultSeverity.ValidationError, ServerApplication.Strings.LoadLocalString("InvalidRange", typeof(ApproveRejectPendingAdjustmentsReviewedListApplet)));
            }

            return res;
        }

        /// <summary>
        /// Stores the two bounds and then calls base, which adds the view drop-down.
        /// </summary>
        public override Result StorePreferences(Dictionary<string, object> prefs)
        {
            StorePreferenceForControl(prefs, "ebApprovalAmtFrom", ApprovalAmtFrom);
            StorePreferenceForControl(prefs, "ebApprovalAmtTo", ApprovalAmtTo);
            return base.StorePreferences(prefs);
        }

        #endregion
 
    }
}
