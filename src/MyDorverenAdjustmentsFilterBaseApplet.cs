/*
 * Base class for dashboard filter applets that show and keep per-user filter settings. InitView
 * stores the dashboard item config and a shared dictionary of unsaved preferences, then swaps the
 * applet's page into "UserControlContainer1". The save, retrieve and clean-up state overrides
 * carry both values across requests. InitialLoad fills controls from the unsaved dictionary first
 * and falls back to the user's stored preferences. StorePreferences and StorePreferenceForControl
 * copy control values back into a caller's dictionary, replacing existing entries. Subclasses
 * supply the PreferenceView key and page URL and add their own edit boxes.
 */
namespace Welririx.Billing
{
    #region Using Directives

    using System.Collections.Generic;
    using Welririx.Core.Prefs;
    using Welririx.Core;
    using Welririx.Core.Business;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;

    #endregion Using Directives

    public abstract class MyDorverenAdjustmentsFilterBaseApplet : ContainedVisualApplet, IMyWelririxPreferenceApplet
    {
        #region "Constants"

        /// <summary>
        /// ID of the view drop-down, whose value is kept under the PreferenceView key.
        /// </summary>
        private const string ViewDropDown = "ddbViewSetting";
        private const string EditBoxBillingCycle = "ebBillingCycle";

        #endregion

        #region "Fields"

        /// <summary>
        /// Set by InitView or restored by RetrieveStateSettings, and read by InitialLoad for the
        /// title and refresh boxes.
        /// </summary>
        private MyWelririxItemUserConfig _config;
        /// <summary>
        /// Unsaved preference values keyed by preference identifier; an entry here takes precedence
        /// over the user's stored preference when controls are filled.
        /// </summary>
        protected Dictionary<string, object> _tempPreferences;

        #endregion

        #region "Properties"

        /// <summary>
        /// Key under which the view drop-down selection is read and stored; each subclass returns
        /// its own static string.
        /// </summary>
        public abstract string PreferenceView { get; }

        #endregion

        #region "Methods"

        /// <summary>
        /// Needs _config and _tempPreferences set beforehand; the title and refresh boxes are cast
        /// without a null check, so both must exist on the page.
        /// </summary>
        protected override Result InitialLoad()
        {
            ((EditBox)this.FindControl("eb_DashboardTitle")).Text = this._config.Title;
            ((EditBox)this.FindControl("eb_DashboardRefresh")).Text = this._config.RefreshRate.ToString();
            var dropDown = FindControl<DropDownBox>(ViewDropDown);
            if(dropDown != null)
            {
                // Lookup order is the unsaved dictionary, then stored preferences: with "2"
                // unsaved and "1" stored, "2" is selected; with neither, the drop-down keeps its
                // default.
                if(this._tempPreferences.ContainsKey(PreferenceView))
                {
                    dropDown.SelectedValue = this._tempPreferences[PreferenceView].ToString();
                }
                else if(CurrentUser.Preferences.Get(PreferenceView) != null)
                {
                    dropDown.SelectedValue = CurrentUser.Preferences.Get(PreferenceView).ToString();
                }
            }
            
            // Runs after the values are loaded, so a hidden billing cycle box still holds its
            // loaded text.
            HideBillingCycle();
            return base.InitialLoad();
        }

        #region Managing Preferences

        protected override string PageUrl
        {
            get { return this.PagePath + "/MyDorverenAdjustmentsFilterApplet.ascx"; }
        }

        /// <summary>
        /// A null control value leaves the dictionary unchanged, so an earlier entry for that key
        /// survives; otherwise the key is overwritten or added.
        /// </summary>
        protected void StorePreferenceForControl(Dictionary<string, object> prefs, string controlId, string preferenceIdentifier)
        {
            var value = Converter.CastToString(this.GetControlValContaining(controlId));
            if(value != null)
            {
                if(prefs.ContainsKey(preferenceIdentifier))
                {
                    prefs[preferenceIdentifier] = value;
                }
                else
                {
                    prefs.Add(preferenceIdentifier, value);
                }
            }
        }

        /// <summary>
        /// Uses the same precedence as the drop-down; if the box is not found, or neither source
        /// has a value, nothing changes.
        /// </summary>
        protected void InitialLoadEditBox(string editBoxId, string preferenceIdentifier)
        {
            var edit = this.FindControl<EditBox>(editBoxId);
            if(edit != null)
            {
                if(this._tempPreferences.ContainsKey(preferenceIdentifier))
                {
                    edit.Text = this._tempPreferences[preferenceIdentifier].ToString(); 
                }
                else if(CurrentUser.Preferences.Get(preferenceIdentifier) != null)
                {
                    edit.Text = CurrentUser.Preferences.Get(preferenceIdentifier).ToString();
                }
            }
        }

        /// <summary>
        /// Must run before the page loads, because InitialLoad reads both fields.
        /// </summary>
        public Result InitView(MyWelririxItemUserConfig config, Dictionary<string, object> tempPreferences)
        {
            this._config = config;
            this._tempPreferences = tempPreferences;
            return SwapView("UserControlContainer1", PageUrl);
        }
        /// <summary>
        /// The billing cycle box is shown only to users with the "Utility Billing" server license.
        /// </summary>
        private void HideBillingCycle()
        {
            if(!this.CurrentUser.HasPurchasedServerLicense("Utility Billing"))
            {
                var billingCycEdit = (EditBox)this.FindControl(EditBoxBillingCycle);
                if(billingCycEdit != null)
                {
                    billingCycEdit.Visible = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// The state keys here must match those in RetrieveStateSettings and CleanUpStateSettings.
        /// </summary>
        protected override void SaveStateSettings()
        {
            SaveStateValue("dashboardConfig", this._config);
            SaveStateValue("temppref", this._tempPreferences);
            base.SaveStateSettings();
        }

        protected override Result RetrieveStateSettings()
        {
            this._config = (MyWelririxItemUserConfig)GetStateValue("dashboardConfig");
            this._tempPreferences = GetStateValue<Dictionary<string, object>>("temppref");

            return base.RetrieveStateSettings();
        }


        protected override void CleanUpStateSettings()
        {
            this.ClearStateValue("dashboardConfig");
            this.ClearStateValue("temppref");
            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Subclasses store their own controls and then call this, so the drop-down value is added
        /// last; it always returns Success.
        /// </summary>
        public virtual Result StorePreferences(Dictionary<string, object> prefs)
        {
            var prefVal = GetControlValContaining<string>(ViewDropDown);
            if(prefVal != null)
            {
                if(prefs.ContainsKey(PreferenceView))
                {
                    prefs[PreferenceView] = prefVal;
                }
                else
                { 
                    prefs.Add(PreferenceView, prefVal);
                }
            }

            return Result.Success;
        }


        #endregion
    }
}
