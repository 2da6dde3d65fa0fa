/*
 * Drives a popup page that builds one packaged adjustment for an account: a parent adjustment
 * holds the type, reason, priority and comments, and each bills-grid row with an amount becomes a
 * child adjustment. InitView stores the account key in state and opens the window, and InitialLoad
 * then loads the account into the parent and creates a bill-type cache for the session. Loading
 * bills copies the search fields into state, validates them and fills the grid. Row edits are
 * checked against the adjustment types allowed for each row's bill type and against maximum
 * adjustable amounts. Saving either confirms a single adjustment or adds the package and opens an
 * approval popup, whose close handler checks amounts again before adding and closing.
 */
using System;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Billing;
using Welririx.Core.AccessControl;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Billing
{
    /// <summary>
    /// An applet for entering a bulk adjustment. 
    /// </summary>
    /// <remarks>
    /// Extends <see cref="ChildVisualApplet"/>.
    /// </remarks>
    public class AdjustmentPackageApplet : ChildVisualApplet
    {
        #region Member Variables
        private const string BILL_TYPES_MONIKER       = "Welririx.Billing.BillTypeCollection";
        /// <summary>
        /// This moniker is registered in CompList under the ADJUSTMENT id in SetDefaultValues, and
        /// every handler gets the parent adjustment back through CompList.GetByID(ADJUSTMENT).
        /// </summary>
        private const string ADJUSTMENT_MONIKER       = "Welririx.Billing.Adjustment";
        private const string ACCOUNT_MONIKER          = "Welririx.Billing.Account";
        /// <summary>
        /// The applet monikers are passed to CallChildApplet together with an EventDelegate; the
        /// child answers through that delegate, and the search applets hand back a GridState of
        /// selected rows.
        /// </summary>
        private const string LINE_ITEM_SEARCH_APPLET  = "Welririx.Billing.LineItemSearchApplet";
        private const string BILL_TYPE_SEARCH_APPLET  = "Welririx.Billing.TransactionLookupBillTypePopupApplet";
        private const string PACKAGED_ADJUSTMENT_APPLET = "Welririx.Billing.PackagedAdjustmentApprovalApplet";
        /// <summary>
        /// Compared with Result.Code after the employee lookup and after loading adjustment types;
        /// a match is turned into a search popup instead of being returned as an error.
        /// </summary>
        private const long AMBIGUOUS_MATCH_RESULT_CODE = 2016;
        #endregion 
        #region State Variables
        /// <summary>
        /// These keys name values kept in page state between postbacks. CleanUpStateSettings clears
        /// all of them except the adjustment type specifier and specific type keys, which stay
        /// until GetSearchCriteria overwrites them.
        /// </summary>
        private const string STATE_ACCOUNT_KEY                  = "AccountKey";
        private const string STATE_ADJUSTMENTS                  = "AdjustmentsCollectioninState";
        private const string STATE_INCLUDE_PENALTY              = "IncludePenalty";
        private const string STATE_INCLUDE_INTERIM_BILLS        = "IncludeInterimBills";
        private const string STATE_INCLUDE_LASTX_BILLS          = "LastXBills";
        private const string STATE_BILL_TYPE_KEY                = "BillTypeKey";
        private const string STATE_ADJUSTMENT_TYPE_SPECIFIER    = "AdjustmentTypeSpecifier";
        private const string STATE_SPECIFIC_ADJUSTMENT_TYPE     = "SpecificAdjustmentType";
        /// <summary>
        /// Holds a dictionary from bill type code to loaded IBillType. InitialLoad creates it empty
        /// and GetValidAdjustmentTypes fills it.
        /// </summary>
        private const string STATE_BILL_TYPE_CACHE              = "BillTypeCache";
        /// <summary>
        /// Set to false by InitialLoad and by every fresh bill load, and to true once
        /// ValidateUpdatedGridRows has accepted grid edits. IsGridDirty only looks at the grid
        /// while this flag is true.
        /// </summary>
        private const string STATE_GRID_EDITED                  = "GridEdited";
        #endregion
        #region Control Names
        /// <summary>
        /// Control and component ids. Most are wrapped in GetDecoratedName before use, while some
        /// calls pass the bare name to SetControlValue or to the ...Containing lookups.
        /// </summary>
        private const string ADJUSTMENT                       = "Adjustment";
        private const string ADJUSTMENT_TYPE_EDITBOX          = "ebAdjustmentType";
        private const string ADJUSTMENT_TYPE_DESC_EDITBOX     = "ebAdjustmentTypeDesc";
        private const string REASON_EDITBOX                   = "ebReason";
        private const string PRIORITY_EDITBOX                 = "ebPriority";
        private const string REASON_DESC_EDITBOX              = "ebReasonDesc";
        private const string PRIORITY_DESCRIPTION_EDITBOX     = "ebPriorityDesc";
        private const string ADJUSTEDBY_EDITBOX               = "ebAdjustedBy";
        private const string ADJUSTEDBYNAME_EDITBOX           = "ebAdjustedByName";
        private const string SPECIFIC_ADJUSTMENT_TYPE_EDITBOX = "ebSpecificAdjustmentType";
        private const string SPECIFIC_ADJUSTMENT_TYPE_DESC_EDITBOX = "ebSpecificAdjustmentTypeDesc";
        private const string LAST_X_BILLS_EDITBOX = "ebLastXBills";
        private const string INCLUDE_PENALTY_CHECKBOX = "chkIncludePenalty";
        private const string INCLUDE_INTERIM_BILLS_CHECKBOX = "chkIncludeInterimBills";
        private const string BILL_TYPE_EDITBOX = "ebBillType";
        /// <summary>
        /// Drop-down read as a string. The handlers below compare its value with "None", "Specific"
        /// and "LineItemAdjustmentType" to decide how row adjustment types are prefilled and
        /// checked.
        /// </summary>
        private const string ADJUSTMENT_TYPE_SPECIFIER_DDB = "ddbDefaultAdjustmentTypeSpecifier";

        /// <summary>
        /// Read-only totals boxes that UpdateTotals fills from the grid's gcAdjustmentAmount
        /// column.
        /// </summary>
        private const string TOTAL_ADJUSTMENT_AMOUNT_EDITBOX = "ebTotalAdjustmentAmount";
        private const string TOTAL_APPROVAL_AMOUNT_EDITBOX = "ebTotalApprovalAmount";
        /// <summary>
        /// Id of the rich-text comments control. GetComments reads it to fill the comment text of
        /// the parent or of the single child adjustment.
        /// </summary>
        private const string m_HTMLCOMMENTSControl = "HTMLComments";
        #endregion
        #region Tab Panes
        /// <summary>
        /// OnClickLoadBills switches this pane to BILLS_TAB after a direct load, and the tab click
        /// handlers fill each tab from the matching .ascx path below.
        /// </summary>
        private const string TAB_PANE_ID = "tpAdjustmentDetails";
        private const string BILLS_TAB = "tPageBills";
        private const string COMMENTS_TAB = "tPageComments";
        #endregion
        #region Grid
        /// <summary>
        /// The bills grid. Its GridState carries the data table whose gc... columns (amounts, line
        /// item key, designator, bill type, adjustment type and key) are read and written
        /// throughout this class.
        /// </summary>
        private const string BILLS_GRID = "grdBills";
        #endregion 
        #region WINDOW SIZE
        /// <summary>
        /// width of the Generic Popup window
        /// </summary>
        private const int WIDTH = 1024;
        /// <summary>
        /// height of the Generic Popup window
        /// </summary>
        private const int HEIGHT = 750;
        /// <summary>
        /// Each path is appended to PagePath to form the user control path passed to FillTab.
        /// </summary>
        private const string BILLS_TAB_PAGE = "/AdjustmentPackageBills.ascx";
        private const string COMMENTS_TAB_PAGE = "/AdjustmentPackageComments.ascx";

        #endregion

        /// <summary>
        /// The page that InitView opens through OpenWindow at WIDTH by HEIGHT.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return PagePath + "/AdjustmentPackageMain.aspx";
            }
        }

        #region Result Codes
        /// <summary>
        /// Structure of all Result Codes for <see cref="AdjustmentPackageApplet"/>.
        /// </summary>		
        public struct ResultCodesApplet
        {
            /// <summary>
            /// Codes placed in Result objects raised by this applet. OnAdjustmentTypeChange and
            /// ValidateSpecificAdjustmentType compare Result.Code with MultipleAdjustmentTypesFound
            /// to switch to a popup search. These are static fields rather than constants, so every
            /// instance shares them.
            /// </summary>
            public static long ComponentIsNull = 0;
            public static long NOTFOUNDControl = 1;
            public static long FAILEDOperation = 2;
            public static long NeedAtLeastOneLineItem = 3;
            public static long MissingAdjustmentAmount = 4;
            public static long InvalidAdjustmentType = 5;
            public static long InvalidAdjustmentAmount = 6;
            public static long InvalidBillType = 7;
            public static long MultipleAdjustmentTypesFound = 8;
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// After the base defaults succeed, registers the parent adjustment and an approval level
        /// component in CompList. Every CompList.GetByID(ADJUSTMENT) call below returns the object
        /// registered here under ADJUSTMENT.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                CompList.Add(ADJUSTMENT_MONIKER, ADJUSTMENT);
                CompList.Add("Welririx.Billing.ApprovalLevel", "ApprovalLevel");
            }
            return result;
        }

        protected override void CleanUpStateSettings()
        {
            // The base cleanup runs first, then this applet's own keys are cleared, including the
            // bill type cache and the saved adjustment collection.
            base.CleanUpStateSettings();
            ClearStateValue(STATE_ACCOUNT_KEY);
            ClearStateValue(STATE_ADJUSTMENTS);
            ClearStateValue(STATE_INCLUDE_PENALTY);
            ClearStateValue(STATE_INCLUDE_INTERIM_BILLS);
            ClearStateValue(STATE_INCLUDE_LASTX_BILLS);
            ClearStateValue(STATE_BILL_TYPE_KEY);
            ClearStateValue(STATE_BILL_TYPE_CACHE);
            ClearStateValue(STATE_GRID_EDITED);
        }

        /// <summary>
        /// This method is called by the applet which wants to call this applet
        /// passing an Account, so that this applet can initialise the prelims.
        /// </summary>
        /// <returns>Success</returns>
        public Result InitView(int accountKey)
        {
            // Saves the account key before the window opens, because SetControlsOnLoad (during
            // InitialLoad) and GetAdjustments read STATE_ACCOUNT_KEY later. Opening PageUrl
            // without this step leaves that key unset for those reads.
            Result result = Result.Success;
            SaveStateValue(STATE_ACCOUNT_KEY, accountKey);
            result += OpenWindow(PageUrl, WIDTH, HEIGHT);
            return result;
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            // The base load must succeed before the cache and the account data are set up.
            result += base.InitialLoad();

            if (result.IsSuccess)
            {
                // Each load starts with a new empty cache, so bill types looked up in
                // GetValidAdjustmentTypes are reused only within this window.
                System.Collections.Generic.IDictionary<string, IBillType> cache = new System.Collections.Generic.Dictionary<string, IBillType>();
                SaveStateValue(STATE_BILL_TYPE_CACHE, cache);
                // The grid starts as untouched, so the first Load Bills click never asks for
                // confirmation.
                SaveStateValue(STATE_GRID_EDITED, false);

                // Loads the account and stamps the parent adjustment with the date, the account
                // and the adjusted-by employee.
                result += SetControlsOnLoad();
            }
            return result;
        }

        /// <summary>
        /// Method is called when the save package button is clicked.
        /// </summary>
        /// <remarks>
        /// Add the primary adjustment to an adjustment collection.
        /// Fills in the LineItem, LineItemSetup, Amount for all the 
        /// child adjustments in the grid to the same collection.
        /// Checks if the user has approval authority for the adjustment.
        /// </remarks>
        /// <returns><paramref name="Result">Result</paramref></returns>
        public Result OnSavePackagedAdjustment()
        {
            // Each step runs only while result is still successful: page validation, the non-zero
            // parent amount check, the per-row amount checks, then the header adjustment type
            // lookup. The collection is built, and saved in STATE_ADJUSTMENTS for the confirm and
            // approval callbacks, only when the header type gives a LineItemSetupKey above 1.
            // LoadAdjustmentTypeRecord sets that key to 1 when no type matches.
            Result result = Result.Success;

            // When page validation fails, the method returns Success and does nothing further.
            if (ValidatePageControls())
            {
                bool validAdjustment = true;
                // Create the Parent Adjustment 
                IAdjustment adjustment = (IAdjustment)CompList.GetByID(ADJUSTMENT);

                // A missing parent adjustment is reported as ComponentIsNull, and no other check
                // runs.
                if (adjustment != null)
                {
                    //check whether the adjustment is null or zero
                    if (adjustment.ApprovalAmount == 0 && adjustment.Amount == 0)
                    {
                        // The package is rejected only when both the approval amount and the
                        // amount of the parent are zero; if either is non-zero, saving goes on.
                        result += new Result(this, ResultCodesApplet.NeedAtLeastOneLineItem, ResultSeverity.Validation, LoadLocalString("NeedAtLeastOneChildAdjustment"));
                    }

                    if (result.IsSuccess)
                    {
                        // Stops at the first row whose amount breaks the rules in
                        // ValidateAdjustmentAmount. A false validAdjustment then skips the rest of
                        // the save, and that row's message has already been set.
                        result += ValidateAllGridRows(out validAdjustment);
                    }

                    if (result.IsSuccess)
                    {
                        if (validAdjustment)
                        {
                            bool isValid = false;
                            // showPopup is false here, so when several current setups share the
                            // code, the one with the highest LineItemSetupKey is used instead of
                            // opening a search.
                            result += LoadAdjustmentTypeRecord(ref adjustment, ADJUSTMENT_TYPE_EDITBOX, ADJUSTMENT_TYPE_DESC_EDITBOX, out isValid, false);

                            if (isValid == true && adjustment.AdjustmentTypeSetup.LineItemSetupKey > 1)
                            {
                                //get the adjustment collection
                                IAdjustmentCollection adjustments;
                                // The collection always starts with the parent, flagged
                                // IsParentAdjustment, followed by one child for each grid row that
                                // has an amount.
                                result += GetAdjustments(out adjustments);

                                #region get adjustments process
                                // Count is at least 1 whenever GetAdjustments succeeded, because
                                // the parent is added first.
                                if (result.IsSuccess && adjustments.Count > 0)
                                {
                                    // A count of 2 means the parent plus one child. The user is
                                    // asked whether to post that child as an ordinary adjustment,
                                    // and the answer arrives in OnConfirmCreateSingleAdjustment.
                                    if (PackageContainsOnlyOneChild(adjustments))
                                    {
                                        result += OpenMessageBox(LoadLocalString("SingleAdjustmentWarning"), new EventDelegate(OnConfirmCreateSingleAdjustment), CmdShowMessageBox.MessageBoxButton.YesNo);
                                    }
                                    else
                                    {
                                        // With two or more children the package is added first,
                                        // and the approval popup then receives the same
                                        // collection. Its close handler checks the amounts again
                                        // and adds the validated package.
                                        result += adjustments.AddAdjustmentPackage(true);
                                        if (result.IsSuccess)
                                        {
                                            result += CallChildApplet(PACKAGED_ADJUSTMENT_APPLET
                                                ,new EventDelegate(OnAdjustmentPackageApprovalPopupClose), adjustments);
                                        }
                                    }
                                    // Saved on both branches, because
                                    // OnConfirmCreateSingleAdjustment and
                                    // OnAdjustmentPackageApprovalPopupClose read the collection
                                    // back from state, not from this call.
                                    SaveStateValue(STATE_ADJUSTMENTS, adjustments);
                                }
                                #endregion
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when the parent component is missing from CompList.
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnSavePackagedAdjustment"));
                }
            }
            return result;
        }
        private string GetComments()
        {
            // Returns NullDefault.StringDefault when the decorated comments control has no value.
            string sComments = NullDefault.StringDefault;
            object val = GetControlValueContaining(GetDecoratedName(m_HTMLCOMMENTSControl));
            if (val != null)
            {
                // The text is converted with Converter.CastToString, so a non-string control value
                // still gives a string.
                sComments = Converter.CastToString(GetControlValueContaining(m_HTMLCOMMENTSControl));
            }
            else
            {
                sComments = NullDefault.StringDefault;
            }
            return sComments;
        }
        /// <summary>
        /// This method is called from OnSavePackagedAdjustment
        /// </summary>
        /// <param name="arrInfo">params coming in</param>
        /// <returns>Result</returns>
        public Result OnConfirmCreateSingleAdjustment(params object[] arrInfo)
        {
            // Runs after the single-adjustment question. Any answer other than "YES" (in any
            // letter case) leaves the page unchanged. On this path the lone child takes the
            // parent's reason, priority, adjuster, date and the page comments, and the parent
            // itself is not posted.
            Result result = Result.Success;
            if (Converter.CastToString(arrInfo[0]).ToUpper().Equals("YES"))
            {
                // The collection comes from state because it was built in OnSavePackagedAdjustment
                // on an earlier request.
                IAdjustmentCollection adjustments = GetStateValue(STATE_ADJUSTMENTS) as IAdjustmentCollection;
                if (adjustments != null)
                {
                    IAdjustment primary = (IAdjustment)CompList.GetByID(ADJUSTMENT);

                    if (primary != null)
                    {
                        // The child is the one entry not flagged as parent, and a package of
                        // exactly two entries has just one such entry.
                        IAdjustment singleAdjustment = adjustments.Cast<IAdjustment>().FirstOrDefault(x => x.IsParentAdjustment == false);
                        // Approval is measured by magnitude, so a credit of -75 gets an approval
                        // amount of 75.
                        singleAdjustment.ApprovalAmount = Math.Abs(singleAdjustment.Amount);
                        singleAdjustment.Reason = primary.Reason;
                        singleAdjustment.Priority = primary.Priority;
                        singleAdjustment.AdjustedBy = primary.AdjustedBy;
                        singleAdjustment.AdjustmentDateTime = primary.AdjustmentDateTime;
                        singleAdjustment.Comments.Text = GetComments();

                        IAdvancedApproval approval = singleAdjustment.GetAdvanceApprovalInstance();
                        // After Submit succeeds, the child's ApprovalLevel key decides the path:
                        // above 1 opens the approval popup with the whole collection, otherwise
                        // the approval is added directly and the window closes.
                        result += approval.Submit(true);
                        if (result.IsSuccess)
                        {
                            if (singleAdjustment.ApprovalLevel.ApprovalLevelKey > 1)
                            {
                                result += CallChildApplet(PACKAGED_ADJUSTMENT_APPLET
                                                    , new EventDelegate(OnAdjustmentPackageApprovalPopupClose), adjustments);
                            }
                            else
                            {
                                result += approval.Add();
                                if (result.IsSuccess)
                                {
                                    // Closing happens only after the add succeeded, so a failed
                                    // add leaves the window open with the error.
                                    result += CloseView(true);
                                }
                            }
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnConfirmCreateSingleAdjustment"));
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentsNullOnConfirmCreateSingleAdjustment"));
                }
            }
            return result;
        }

        /// <summary>
        /// This method is called from secondary popup applet PackagedAdjustmentApprovalApplet
        /// On popup close adjustment package is added
        /// </summary>
        /// <param name="arrInfo">params coming in</param>
        /// <returns>Result</returns>
        public Result OnAdjustmentPackageApprovalPopupClose(params object[] arrInfo)
        {
            // Expects exactly one argument, the approval returned by the popup. With any other
            // count nothing is added, and validAdjustment stays false, so the window stays open.
            // The saved collection is checked again against fresh adjustable maximums; if any
            // amount now exceeds its maximum, nothing is added and the grid shows the new
            // maximums.
            Result result = Result.Success;
            bool validAdjustment = false;
            if (arrInfo.Count() == 1)
            {
                IAdjustmentApproval newApproval = (IAdjustmentApproval)arrInfo[0];
                object val = GetStateValue(STATE_ADJUSTMENTS);
                IAdjustmentCollection adjustments;

                // The type test also excludes null, so a missing or replaced state value is
                // reported as ComponentIsNull.
                if (val != null && val is IAdjustmentCollection)
                {
                    adjustments = (IAdjustmentCollection)val;

                    if (newApproval != null && adjustments != null)
                    {
                        // Loads the current adjustable amounts for every child and runs the same
                        // sign and limit rules as the grid checks.
                        result += ReValidatePackagedAdjustments(adjustments, out validAdjustment);
                        if (result.IsSuccess)
                        {
                            if (validAdjustment)
                            {
                                // A single child gets the approval attached and is added through
                                // its advanced approval instance. For a larger package, the parent
                                // carries the approval and the page comments, and the whole
                                // package is added.
                                if (PackageContainsOnlyOneChild(adjustments))
                                {
                                    IAdjustment singleAdjustment = adjustments.Cast<IAdjustment>().FirstOrDefault(x => x.IsParentAdjustment == false);
                                    if (newApproval != null)
                                    {
                                        singleAdjustment.AdustmentApprovals.Add(newApproval);
                                    }
                                    result += singleAdjustment.GetAdvanceApprovalInstance().Add();

                                }
                                else
                                {
                                    
                                    IAdjustment parent = adjustments.Cast<IAdjustment>().FirstOrDefault(x => x.IsParentAdjustment == true);
                                    parent.Comments.Text = GetComments();
                                    if (newApproval != null)
                                    {
                                        parent.AdustmentApprovals.Add(newApproval);
                                    }
                                    // Adds parent and children together after the check above has
                                    // passed.
                                    result += adjustments.AddValidatedPackage();
                                }
                            }
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentsNullOnAdjustmentPackageApprovalPopupClose"));
                }
            }
            if (result.IsSuccess)
            {
                // The window closes only when every step succeeded and the amounts passed the
                // check; otherwise it stays open showing messages or updated maximums.
                if(validAdjustment)
                {
                    result += CloseView(true);
                }
            }
            return result;
        }

        /// <summary>
        /// This method is called on the click of the search button of the bill type textbox
        /// </summary>
        /// <returns>Result</returns>
        public Result OnBillTypePopupSelect()
        {
            // The bill type search starts from the parent's current bill type text, and
            // OnBillTypePopupClose receives the selection.
            Result result = Result.Success;

            IAdjustment adjustment = (IAdjustment)CompList.GetByID(ADJUSTMENT);
            if (adjustment != null)
            {
                // A missing parent gives ComponentIsNull, and no popup opens.
                result += CallChildApplet(BILL_TYPE_SEARCH_APPLET, new EventDelegate(OnBillTypePopupClose), adjustment.BillType.BillType);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnBillTypePopupSelect"));
            }
            return result;
        }

        /// <summary>
        /// This method is called from the bill type search popup
        /// </summary>
        /// <param name="p_GridState">params of grid state coming in</param>
        /// <returns>Result</returns>
        public Result OnBillTypePopupClose(params object[] p_GridState)
        {
            // Takes the first selected row of the returned grid and copies its code and key into
            // the parent adjustment and the bill type box. It then checks the specific adjustment
            // type again against the new bill type, so an incompatible choice is flagged at once;
            // the isValid value is not used further here.
            Result result = Result.Success;
            IAdjustment adjustment = (IAdjustment)CompList.GetByID(ADJUSTMENT);
            if (adjustment != null)
            {
                // A null or empty argument list (for example, the popup closed without a choice)
                // leaves everything unchanged.
                if (p_GridState != null && p_GridState.Length > 0)
                {
                    GridState gs = (GridState)p_GridState[0];
                    if (gs.SelectedRows.Count > 0)
                    {
                        // The key comes from the popup's column named by the STATE_BILL_TYPE_KEY
                        // text, "BillTypeKey".
                        int billTypeKey = Converter.CastToInt(gs.SelectedRows[0].Cells.GetByInternalColumnID(STATE_BILL_TYPE_KEY).Value);
                        string billType = Converter.CastToString(gs.SelectedRows[0].Cells.GetByInternalColumnID("BillType").Value);
                        result += SetControlValue(BILL_TYPE_EDITBOX, billType);

                        adjustment.BillType.BillType = billType;
                        adjustment.BillType.BillTypeKey = billTypeKey;

                        bool isValid = false;
                        result += ValidateSpecificAdjustmentType(out isValid);
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnBillTypePopupClose"));
            }
            return result;
        }

        /// <summary>
        /// This method is called on bill type textbox value change
        /// </summary>
        /// <param name="isValid">out param to return whether its valid</param>
        /// <returns>Result</returns>
        public Result ValidateBillTypeChange(out bool isValid)
        {
            // First resets the parent's bill type key to 1, so an empty box leaves key 1 and
            // isValid true. A non-empty code is looked up by exact BillType match. When it is
            // found, the loaded bill type replaces the parent's and its code is written back to
            // the box. Otherwise isValid is false and the box shows "Invalid BillType".
            Result result = Result.Success;
            isValid = true;

            IAdjustment adj = (IAdjustment)CompList.GetByID(ADJUSTMENT);
            if (adj != null)
            {
                IBillType billType;

                adj.BillType.BillTypeKey = 1;
                string val = GetControlValue(GetDecoratedName(BILL_TYPE_EDITBOX)).ToString();
                if (!val.IsNullOrWhitespace())
                {
                    billType = NewComponent<IBillType>();
                    // A failed load and a no-data load both take the invalid branch below.
                    result += billType.Load<IBillType>(x => x.BillType == val);
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        adj.BillType = billType;
                        result += SetControlValue(BILL_TYPE_EDITBOX, billType.BillType);
                    }
                    else
                    {
                        isValid = false;
                        result += SetValidationMessage(BILL_TYPE_EDITBOX, "Invalid BillType");
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullValidateBillTypeChange"));
            }
            return result;
        }

        /// <summary>
        /// Handles grid control on row change content
        /// </summary>
        /// <remarks>
        /// For every set of rows, LineItemSetup is derived
        /// If its bad debts, then Adjustment Amount is not validated
        /// Whether Bill Type Code is empty string or blank space or null
        /// determines whether [LineItemSetupKey].[LineItemSetUpKey] is considered
        /// </remarks>
        /// <returns>Result</returns>
        public Result OnBillsGridRowChange()
        {
            // Delegates to ValidateUpdatedGridRows, which checks only the rows that the grid
            // reports as updated.
            return ValidateUpdatedGridRows();
        }

        /// <summary>
        /// handle the totals row
        /// </summary>
        /// <returns>Result</returns>
        public Result OnGridBulkChangeComplete()
        {
            // Recomputes both totals after a bulk change, so the header boxes match all grid rows.
            return UpdateTotals();
        }

        /// <summary>
        /// handle totals row
        /// </summary>
        /// <returns>Result</returns>
        private Result UpdateTotals()
        {
            // The adjustment total keeps signs while the approval total adds magnitudes: rows of
            // -50 and 30 give an adjustment total of -20 and an approval total of 80. A missing
            // grid gives NOTFOUNDControl, and the boxes are left unchanged.
            Result result = Result.Success;

            decimal adjustmentAmountTotal = NullDefault.DecimalDefault;
            decimal approvalAmountTotal = NullDefault.DecimalDefault;
            decimal adjAmt = NullDefault.DecimalDefault;

            GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;
            if (grid != null)
            {
                // Looping over dv.Table.Rows covers every row of the underlying table and ignores
                // any filter or sort on the view.
                DataView dv = grid.Data;
                if (dv != null)
                {
                    foreach (DataRow row in dv.Table.Rows)
                    {
                        adjAmt = Converter.ConvertToDecimal(row["gcAdjustmentAmount"]);
                        approvalAmountTotal += Math.Abs(adjAmt);
                        adjustmentAmountTotal += adjAmt;
                    }
                }
                // The totals are written with decimal.ToString, so their format follows the
                // server's current culture.
                result += SetControlValue(GetDecoratedName(TOTAL_ADJUSTMENT_AMOUNT_EDITBOX), adjustmentAmountTotal.ToString());
                result += SetControlValue(GetDecoratedName(TOTAL_APPROVAL_AMOUNT_EDITBOX), approvalAmountTotal.ToString());
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("GridNotFoundUpdateTotals"));
            }
            return result;
        }

        /// <summary>
        /// Checks every grid row's amount with ValidateAdjustmentAmount before saving, using the
        /// row's line item amount and gcMaxAdjAmount as the limit. The loop stops at the first
        /// invalid row, so only that row gets a message; later rows are checked only after it is
        /// corrected.
        /// </summary>
        private Result ValidateAllGridRows(out bool isValid)
        {
            Result result = Result.Success;
            ServerApplication.NewComponent<ILineItemSetup>();
            decimal lineItemAmount = NullDefault.DecimalDefault;
            decimal originalAmount = NullDefault.DecimalDefault;
            decimal adjustmentAmount = NullDefault.DecimalDefault;
            string lineItem = NullDefault.StringDefault;
            string billNo = NullDefault.StringDefault;
            string designator = NullDefault.StringDefault;
            isValid = true;
           

            // A missing grid gives NOTFOUNDControl but leaves isValid true. The failed result
            // still stops the save, because the caller checks result first.
            GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;
            if (grid != null)
            {                
                DataView dv = grid.Data;
                if (dv != null)
                {
                    foreach (DataRow row in dv.Table.Rows)
                    {
                        // Once a row fails, this guard and the break below keep later rows from
                        // being processed.
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            // The values are reset for each row, so a row with a null cell does
                            // not inherit the previous row's value.
                            lineItemAmount = NullDefault.DecimalDefault;
                            adjustmentAmount = NullDefault.DecimalDefault;
                            originalAmount = NullDefault.DecimalDefault;
                            lineItem = NullDefault.StringDefault;

                            if (row["gcAdjustmentAmount"] != null)
                            {
                                adjustmentAmount = Converter.ConvertToDecimal(row["gcAdjustmentAmount"]);
                            }
                            if (row["gcMaxAdjAmount"] != null)
                            {
                                originalAmount = Converter.ConvertToDecimal(row["gcMaxAdjAmount"]);
                            }

                            if (row["gcMaxAdjAmount"] != null)
                            {
                                originalAmount = Converter.ConvertToDecimal(row["gcMaxAdjAmount"]);
                            }

                            if (row["gcLineItemAmount"] != null)
                            {
                                lineItemAmount = Converter.ConvertToDecimal(row["gcLineItemAmount"]);
                            }

                            if (row["gcLineItem"] != null)
                            {
                                lineItem = Converter.CastToString(row["gcLineItem"]);
                            }

                            bool amountValid = true;
                            // The bill key and the designator are used only in the message text,
                            // so the user can tell which row failed.
                            billNo = Converter.CastToString(row["gcBillKey"]);
                            designator = Converter.CastToString(row["gcTransactionDesignator"]);

                            result += ValidateAdjustmentAmount(grid, lineItemAmount, lineItem, adjustmentAmount, originalAmount, billNo, designator, out amountValid);
                            if (!result.IsSuccess || amountValid == false)
                            {
                                isValid = false;
                                break;
                            }

                        }
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("GridNotFoundValidateAllGridRows"));
            }
            return result;
        }
        /// <summary>
        /// when grid is loaded and edited the update event occurs
        /// call this method to validate the updated grid
        /// </summary>
        /// <returns>Result</returns>
        /// <remarks>
        /// For every set of rows, LineItemSetup is derived
        /// If its bad debts, then Adjustment Amount is not validated
        /// Whether Bill Type Code is empty string or blank space or null
        /// determines whether [LineItemSetupKey].[LineItemSetUpKey] is considered
        /// </remarks>
        private Result ValidateUpdatedGridRows()
        {
            // For each updated row, finds the adjustment type code and checks that it is allowed
            // for the row's bill type. It then writes the type back to the data rows, forces a
            // negative sign for credit types and checks the amount. Edits are accepted and the
            // grid refreshed only when every updated row passed; otherwise the edits stay pending
            // and the messages are shown.
            Result result = Result.Success;

            string adjustmentTypeCode = NullDefault.StringDefault;
            decimal lineItemAmount = NullDefault.DecimalDefault;
            bool isValid = true;

            GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;
            // One component serves every row, and each Load replaces its contents with the setup
            // for that row's code.
            ILineItemSetup lineItemSetup = ServerApplication.NewComponent<ILineItemSetup>();

            if (grid != null)
            {
                decimal originalAmount = NullDefault.DecimalDefault;
                decimal adjustmentAmount = NullDefault.DecimalDefault;
                string lineItem = NullDefault.StringDefault;
                string billNo = NullDefault.StringDefault;
                string billType = NullDefault.StringDefault;
                string designator = NullDefault.StringDefault;
                bool isAdjTypeValid = true;
                string rowKey = NullDefault.StringDefault;

                foreach (GridState.GridRow innerRow in grid.UpdatedRows)
                {
                    // The primary-column value of the row is compared later with gcLineItemKey by
                    // UpdateGridAmount and UpdateGridAdjustmentType.
                    rowKey = Converter.CastToString(innerRow.Cells[grid.PrimaryColumn].Value);

                    adjustmentTypeCode = NullDefault.StringDefault;
                    designator = NullDefault.StringDefault;
                    billNo = NullDefault.StringDefault;
                    billType = NullDefault.StringDefault;
                    lineItem = NullDefault.StringDefault;
                    int iLineItemKey = NullDefault.IntDefault;
                    lineItemAmount = NullDefault.DecimalDefault;
                    adjustmentAmount = NullDefault.DecimalDefault;
                    originalAmount = NullDefault.DecimalDefault;
                    designator = NullDefault.StringDefault;

                    if (innerRow.Cells["gcAdjustmentType"] != null)
                    {
                        adjustmentTypeCode = Converter.CastToString(innerRow.Cells["gcAdjustmentType"].Value);
                    }

                    if (innerRow.Cells["gcBillType"] != null)
                    {
                        billType = Converter.CastToString(innerRow.Cells["gcBillType"].Value);
                    }

                    if (innerRow.Cells["gcLineItem"] != null)
                    {
                        lineItem = Converter.CastToString(innerRow.Cells["gcLineItem"].Value);
                    }

                    if (innerRow.Cells["gcLineItemKey"] != null)
                    {
                        iLineItemKey = Converter.CastToInt(innerRow.Cells["gcLineItemKey"].Value);
                    }

                    // Retrieved from the UI
                    if (innerRow.Cells["gcAdjustmentAmount"] != null)
                    {
                        adjustmentAmount = Converter.ConvertToDecimal(innerRow.Cells["gcAdjustmentAmount"].Value);
                    }

                    if (innerRow.Cells["gcMaxAdjAmount"] != null)
                    {
                        originalAmount = Converter.ConvertToDecimal(innerRow.Cells["gcMaxAdjAmount"].Value);
                    }

                    if (innerRow.Cells["gcLineItemAmount"] != null)
                    {
                        lineItemAmount = Converter.ConvertToDecimal(innerRow.Cells["gcLineItemAmount"].Value);
                    }


                    if (innerRow.Cells["gcTransactionDesignator"] != null)
                    {
                        designator = Converter.CastToString(innerRow.Cells["gcTransactionDesignator"].Value);
                    }

                    // A row without its own bill type takes the nearest bill type above it in the
                    // grid (see FindBillType). If none is found, billType stays blank and
                    // ValidateAdjustmentType cannot mark the code valid.
                    if (billType.IsNullOrWhitespace())
                    {
                        FindBillType(iLineItemKey, out billType);
                    }

                    // The load result is kept in its own variable, so isAdjTypeValid reflects this
                    // row's load alone and not the result gathered from earlier rows.
                    Result loadResult = lineItemSetup.Load<ILineItemSetup>(x => x.Code == adjustmentTypeCode);
                    result += loadResult;
                    isAdjTypeValid = loadResult.IsSuccess && !loadResult.IsNoDataFound;
                    if (isAdjTypeValid)
                    {
                        adjustmentTypeCode = lineItemSetup.Code;
                        // Validity now also requires the code to be one of the bill type's allowed
                        // line item setups. displayMsg is false because the messages are chosen
                        // below.
                        result += ValidateAdjustmentType(grid.ID + "!" + "gcAdjustmentType", billType, adjustmentTypeCode, false, out isAdjTypeValid);
                    }
                    if (!isAdjTypeValid)
                    {
                        // There are three outcomes. A blank code with a non-zero amount gets
                        // "MissingAdjustmentType", a non-blank code gets "InvalidAdjustmentType"
                        // for this bill type, and a blank code with a zero amount passes with no
                        // message.
                        if (adjustmentTypeCode.IsNullOrWhitespace() && adjustmentAmount != 0)
                        {
                            result += SetValidationMessage(grid.ID + "!" + "gcAdjustmentType", LoadLocalString("MissingAdjustmentType"));
                            isValid = false;
                        }
                        else if (!adjustmentTypeCode.IsNullOrWhitespace())
                        {
                            result += SetValidationMessage(grid.ID + "!" + "gcAdjustmentType", LoadLocalString("InvalidAdjustmentType", adjustmentTypeCode, billType));
                            isValid = false;
                        }
                    }
                    else
                    {
                        // Writes the resolved code and key into every data row with this line item
                        // key and designator, which keeps the Principal and Penalty rows of one
                        // line item apart.
                        UpdateGridAdjustmentType(Converter.CastToInt(rowKey), designator, lineItemSetup.Code, lineItemSetup.LineItemSetupKey);
                        if (innerRow.Cells["gcAdjustmentAmount"] != null)
                        {
                            // Credit types always carry a negative amount: an entry of 40 or -40
                            // becomes -40 before validation and write-back. Other designations
                            // keep the sign as typed.
                            if (lineItemSetup.Designation.Equals(Converter.CastToString(AdjustmentDesignation.Credit)))
                            {
                                adjustmentAmount = -Math.Abs(adjustmentAmount);
                            }

                            bool amountValid = true;
                            if (innerRow.Cells["gcBillKey"] != null)
                            {
                                billNo = Converter.CastToString(innerRow.Cells["gcBillKey"].Value);
                            }

                            result += ValidateAdjustmentAmount(grid, lineItemAmount, lineItem, adjustmentAmount, originalAmount, billNo, designator, out amountValid);
                            // The amount is written back even when it fails validation, so the
                            // sign correction shows in the grid either way.
                            UpdateGridAmount(Converter.CastToInt(rowKey), designator, adjustmentAmount);
                            // A failed row still lets later updated rows be processed, so each of
                            // them can get its own message, unlike ValidateAllGridRows.
                            if (amountValid == false)
                            {
                                isValid = false;
                            }
                        }
                    }
                }

                // These calls act on rowKey, designator and amounts left over from the last
                // edited row only. With no updated rows, they use the default values.
                if (isValid)
                {
                    if (adjustmentAmount.Equals(0.00M))
                    {
                        UpdateGridAmount(Converter.CastToInt(rowKey), designator, adjustmentAmount);
                    }
                    if (adjustmentTypeCode.IsNullOrWhitespace())
                    {
                        UpdateGridAdjustmentType(Converter.CastToInt(rowKey), designator, "", 1);
                    }

                    if (result.IsSuccess)
                    {
                        // AcceptEdits and Refresh run only while result is still successful.
                        // STATE_GRID_EDITED is set after them either way and marks the grid as
                        // holding the user's work for IsGridDirty.
                        result += grid.AcceptEdits();
                    }
                    if (result.IsSuccess)
                    {
                        result += grid.Refresh(true);
                    }
                    SaveStateValue(STATE_GRID_EDITED, true);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("GridNotFoundValidateUpdatedGridRows"));
            }

            return result;
        }
        /// <summary>
        /// Sets gcAdjustmentAmount on every data row whose gcLineItemKey equals the given key and
        /// whose designator text matches exactly. Rows of the same line item with another
        /// designator stay unchanged. The grid is fetched again on each call, so the current
        /// GridState is used.
        /// </summary>
        private void UpdateGridAmount(int lineItemKeyToUpdate, string designatorToUpdate, decimal amount)
        {
            GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;

            foreach (DataRow dr in grid.Data.Table.Rows)
            {
                int lineItemKey = Converter.CastToInt(dr["gcLineItemKey"]);

                 if (lineItemKey == lineItemKeyToUpdate)
                 {

                    bool isValidDesignator = false;
                    string designator = Converter.CastToString(dr["gcTransactionDesignator"]);
                    isValidDesignator = designator.Equals(designatorToUpdate);
                    
                    if (isValidDesignator)
                    {
                        dr["gcAdjustmentAmount"] = amount;
                    }

                }
            }
        }

        /// <summary>
        /// Matches rows the same way as UpdateGridAmount and writes both the adjustment type code
        /// and its key, so the gcAdjustmentTypeKey column that GetAdjustments reads matches the
        /// code shown.
        /// </summary>
        private void UpdateGridAdjustmentType(int lineItemKeyToUpdate, string designatorToUpdate, string adjustmentType, int adjustmentTypeKey)
        {
            GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;

            foreach (DataRow dr in grid.Data.Table.Rows)
            {
                int lineItemKey = Converter.CastToInt(dr["gcLineItemKey"]);

                if (lineItemKey == lineItemKeyToUpdate)
                {

                    bool isValidDesignator = false;
                    string designator = Converter.CastToString(dr["gcTransactionDesignator"]);
                    isValidDesignator = designator.Equals(designatorToUpdate);
                    
                    if (isValidDesignator)
                    {
                        dr["gcAdjustmentType"] = adjustmentType;
                        dr["gcAdjustmentTypeKey"] = adjustmentTypeKey;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses Credit or Debit for a line item and always returns Success. A non-blank
        /// designation is Credit only when it equals the Credit enum's string; any other text is
        /// Debit. A blank designation uses the sign of the maximum, so -10 gives Credit while 0 or
        /// 25 give Debit.
        /// </summary>
        private Result DetermineLineItemDesignation(string lineItemDesignation, decimal maxAdjustmentAmount, out AdjustmentDesignation originalLineItemDesignation)
        {
            Result result = Result.Success;
            if (lineItemDesignation.IsNullOrWhitespace() == false)
            {
                if (lineItemDesignation.Equals(Converter.CastToString(AdjustmentDesignation.Credit)))
                {
                    originalLineItemDesignation = AdjustmentDesignation.Credit;
                }
                else
                {
                    originalLineItemDesignation = AdjustmentDesignation.Debit;
                }
            }
            else if (maxAdjustmentAmount < decimal.Zero)
            {
                originalLineItemDesignation = AdjustmentDesignation.Credit;
            }
            else
            {
                originalLineItemDesignation = AdjustmentDesignation.Debit;
            }
            return result;
        }

        /// <summary>
        /// Validates the Adjustment Type
        /// </summary>
        /// <param name="ctrlId"></param>
        /// <param name="billTypeCode"></param>
        /// <param name="adjustmentTypeCode"></param>
        /// <param name="displayMsg"></param>
        /// <param name="isValid"></param>
        /// <returns></returns>
        private Result ValidateAdjustmentType(string ctrlId, string billTypeCode, string adjustmentTypeCode, bool displayMsg, out bool isValid)
        {
            // Loads the bill type, or takes it from the cache, and reports whether any of its line
            // item setups has exactly this code. A blank bill type code gives no bill type, and a
            // bill type without setups returns an error result, so in both cases isValid stays
            // false. A message is set only when displayMsg is true.
            Result result = Result.Success;
            isValid = false;

            IBillType billType = null; 
            result += GetValidAdjustmentTypes(billTypeCode, out billType);
            if (result.IsSuccess && billType != null && billType.BillTypeLineItemSetups.Count > 0)
            {
                isValid = billType.BillTypeLineItemSetups.Cast<IBillTypeLineItemSetup>().Any(x => x.LineItemSetup.Code == adjustmentTypeCode);
                if (!isValid)
                {
                    if (displayMsg)
                    {
                        result += SetValidationMessage(ctrlId, LoadLocalString("InvalidAdjustmentType", adjustmentTypeCode, billTypeCode));
                    }
                }
            }
            return result;
        }
        
        private Result ValidateAdjustmentAmount(GridState gs, decimal lineItemAmount, string lineItem
            , decimal adjustmentAmount, decimal maxAdjustmentAmount, string billNo, string designator, out bool isValid)
        {
            Result result = Result.Success;
            isValid = true;

            if (lineItemAmount < decimal.Zero) //Reversals and Credits Only
            {
                if (adjustmentAmount > decimal.Zero)  // Reverse Credit
                {
                    if (Math.Abs(adjustmentAmount) > Math.Abs(maxAdjustmentAmount))
                    {
                        result += SetValidationMessage(gs.ID + "!" + "gcAdjustmentAmount", LoadLocalString("InvalidAdjustmentAmount", billNo, lineItem, designator));
                        isValid = false;
                    }
                }
                else if (adjustmentAmount < decimal.Zero)  // Credit to a credit
                {
                    result += SetValidationMessage(gs.ID + "!" + "gcAdjustmentAmount", LoadLocalString("InvalidCreditToCredit", billNo, lineItem, designator));
                    isValid = false;
                }
            }
            else
            {
                if (adjustmentAmount < decimal.Zero && Math.Abs(adjustmentAmount) > Math.Abs(maxAdjustmentAmount))  //Debiting/Crediting positive Line Item
                {
                    result += SetValidationMessage(gs.ID + "!" + "gcAdjustmentAmount", LoadLocalString("InvalidAdjustmentAmount", billNo, lineItem, designator));
                    isValid = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a table with the grid's columns and one row for each child adjustment that has a
        /// non-zero amount, a type key other than 1 and a matching grid row. It then asks the line
        /// item collection to refresh the adjustable amounts in that table.
        /// ReValidatePackagedAdjustments checks the returned table; a missing grid gives
        /// NOTFOUNDControl and a null table.
        /// </summary>
        private Result GetLineItemsForValidation(IAdjustmentCollection packageAdjustments, out DataTable dt)
        {
            Result result = Result.Success;
            DataTable returnTable = null;
            GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;

            if (grid != null)
            {
                int rowNumber = 0;
                var transactionDesignator = NullDefault.StringDefault;
                bool validDesignation = false;
                int lineItemKey = 0;
                // Clone copies the columns but no rows, so the positional Rows.Add below must list
                // its values in the grid table's column order. Adding or moving a grid column
                // means changing that call.
                returnTable = grid.Data.Table.Clone();
                foreach (IAdjustment adjustment in packageAdjustments)
                {
                    if (adjustment.IsParentAdjustment == false)
                    {
                        
                        if (!adjustment.Amount.Equals(0.0M) && adjustment.AdjustmentTypeSetup.LineItemSetupKey != 1)
                        {
                            var billType = NullDefault.StringDefault;
                            foreach (DataRow dr in grid.Data.Table.Rows)
                            {
                                // Tracks the last non-blank bill type seen during the scan, so a
                                // row without its own bill type takes the nearest one above it, as
                                // FindBillType does.
                                if (!Converter.CastToString(dr["gcBillType"]).IsNullOrWhitespace())
                                {
                                    billType = Converter.CastToString(dr["gcBillType"]);
                                }

                                lineItemKey = Converter.CastToInt(dr["gcLineItemKey"]);
                                if (lineItemKey == adjustment.LineItem.LineItemKey)
                                {
                                    validDesignation = false;
                                    transactionDesignator = Converter.CastToString(dr["gcTransactionDesignator"]);
                                    // Only PrincipalCharge and PenaltyCharge map to grid
                                    // designator text. Any other designator leaves
                                    // validDesignation false, and no row is added.
                                    switch (adjustment.TransactionDesignator)
                                    {
                                        case TransactionDesignator.PrincipalCharge:
                                            validDesignation = transactionDesignator.Equals("Principal");
                                            break;
                                        case TransactionDesignator.PenaltyCharge:
                                            validDesignation = transactionDesignator.Equals("Penalty");
                                            break;
                                    }

                                    if (validDesignation)
                                    {
                                        int billKey = Converter.CastToInt(dr["gcBillKey"]);
                                        decimal maxAdjustmentAmount = Converter.ConvertToDecimal(dr["gcMaxAdjAmount"]);

                                        
                                        //see if the new adjustment attempted to be created to a new line item is sound before continuing
                                        if (!((maxAdjustmentAmount < 0.00M && adjustment.Amount > 0)
                                        || (maxAdjustmentAmount > 0.00M && adjustment.Amount < 0)))
                                        {
                                            // A row is added only when the adjustment runs against
                                            // the sign of the maximum: a negative maximum with a
                                            // positive amount, or a positive maximum with a
                                            // negative amount. Otherwise this break ends the
                                            // search for this adjustment without adding a row.
                                            break;
                                        }

                                        string tmpBillTypeCode = Converter.CastToString(dr["gcBillType"]);
                                        if (tmpBillTypeCode.IsNullOrWhitespace())
                                        {
                                            tmpBillTypeCode = billType;
                                        }

                                        // Holds the bill key, the line item key, the bill type,
                                        // the line item text, the adjustment's own amount and the
                                        // designator. rowNumber counts the added rows from 1
                                        // across the whole table.
                                        returnTable.Rows.Add(billKey, adjustment.LineItem.LineItemKey, 1, tmpBillTypeCode
                                        , NullDefault.DateTimeDefault, string.Empty, string.Empty, NullDefault.DecimalDefault
                                        , Converter.CastToString(dr["gcLineItem"]), string.Empty, string.Empty, string.Empty, string.Empty, 1, 0
                                        , 0, adjustment.Amount, string.Empty, transactionDesignator, ++rowNumber);

                                        // Each adjustment adds at most one row, from the first
                                        // grid row that matches its line item and designator.
                                        break;

                                    }
                                }
                            }
                        }
                    }
                }

                ILineItemCollection lineItemCollection = ServerApplication.NewComponent<ILineItemCollection>();
                // Fills the adjustable amounts in place through the ref parameter, and the
                // revalidation compares against these refreshed gcMaxAdjAmount values.
                result += lineItemCollection.LoadLineItemsAdjustableAmount(ref returnTable);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("GridNotFoundGetLineItemsForValidation"));
            }
            dt = returnTable;
            return result;
        }

        /// <summary>
        /// Copies each candidate's refreshed gcMaxAdjAmount into the grid row with the same line
        /// item key and designator. The edits are accepted and the grid refreshed after each
        /// candidate, so the new maximums appear on the page.
        /// </summary>
        private Result UpdateGridWithUpdatedMaxAdjustAmounts(ref GridState gs, DataTable validationCandidateTable)
        {
            Result result = Result.Success;
            bool isMatch = false;
            foreach (DataRow validationCandidate in validationCandidateTable.Rows)
            {
                foreach (DataRow dr in gs.Data.Table.Rows)
                {
                    // Loops through every grid row for each candidate, so the work grows with
                    // candidates times rows; the break stops at the first row that matches both
                    // fields.
                    if (Converter.CastToInt(dr["gcLineItemKey"]) == Converter.CastToInt(validationCandidate["gcLineItemKey"]))
                    {
                        isMatch = false;

                        if (Converter.CastToString(dr["gcTransactionDesignator"]) == Converter.CastToString(validationCandidate["gcTransactionDesignator"]))
                        {
                            isMatch = true;
                        }

                        if (isMatch)
                        {
                            string rowID = Converter.CastToString(dr[gs.PrimaryColumn]);
                            result += gs.SetCellData(rowID, "gcMaxAdjAmount", Converter.ConvertToDecimal(validationCandidate["gcMaxAdjAmount"]));
                            break;
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    // since the maximum amount has been adjusted in the grid, attempting to grab
                    // those modified values from the UI once more, we need to cement them in, first
                    // we accept the edits
                    gs.AcceptEdits();
                    // the grid is then refreshed so the new format can be recognized back
                    // within the UI
                    gs.Refresh(true);
                }
            }
            return result;
        }

        /// <summary>
        /// validAdjustments starts true and becomes false if any candidate row fails
        /// ValidateAdjustmentAmount. Every row is checked, not only up to the first failure. The
        /// refreshed maximums are written to the grid only when something failed. An empty
        /// candidate table leaves the package valid.
        /// </summary>
        private Result ReValidatePackagedAdjustments(IAdjustmentCollection packageAdjustments, out bool validAdjustments)
        {
            Result result = Result.Success;
            validAdjustments = true;

            DataTable validationCandidateTable;
            result += GetLineItemsForValidation(packageAdjustments, out validationCandidateTable);

            if (result.IsSuccess && validationCandidateTable != null)
            {
                GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;
                if (grid != null)
                {
                    string lineItem = NullDefault.StringDefault;
                    decimal lineItemAmount = NullDefault.DecimalDefault;
                    decimal originalAmount = NullDefault.DecimalDefault;
                    decimal adjustmentAmount = NullDefault.DecimalDefault;
                    string billNo = NullDefault.StringDefault;
                    string designator = NullDefault.StringDefault;
                    bool amountValid = false;


                    foreach (DataRow dr in validationCandidateTable.Rows)
                    {

                        if (dr["gcLineItem"] != null)
                        {
                            lineItem = Converter.CastToString(dr["gcLineItem"]);
                        }

                        if (dr["gcAdjustmentAmount"] != null)
                        {
                            adjustmentAmount = Converter.ConvertToDecimal(dr["gcAdjustmentAmount"]);
                        }

                        if (dr["gcMaxAdjAmount"] != null)
                        {
                            originalAmount = Converter.ConvertToDecimal(dr["gcMaxAdjAmount"]);
                        }

                        if (dr["gcLineItemAmount"] != null)
                        {
                            lineItemAmount = Converter.ConvertToDecimal(dr["gcLineItemAmount"]);
                        }

                        if (dr["gcBillKey"] != null)
                        {
                            billNo = Converter.CastToString(dr["gcBillKey"]);
                        }

                        if (dr["gcTransactionDesignator"] != null)
                        {
                            designator = Converter.CastToString(dr["gcTransactionDesignator"]);
                        }

                        // Each failing row gets a message on the grid's amount column that names
                        // its bill and line item.
                        result += ValidateAdjustmentAmount(grid, lineItemAmount, lineItem, adjustmentAmount, originalAmount, billNo, designator, out amountValid);
                        if(amountValid == false)
                        {
                            validAdjustments = false;
                        }
                    }

                    // The updated maximums are shown only when something failed, so the user can
                    // correct the amounts before approving again.
                    if (!validAdjustments)
                    {
                        result += UpdateGridWithUpdatedMaxAdjustAmounts(ref grid, validationCandidateTable);
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("GridNotFoundReValidateAmounts"));
                }
            }
            return result;
        }

        /// <summary>
        /// This method is called when the popup, is closed
        /// blank out the page controls
        /// </summary>
        /// <returns><paramref name="Result">Result</paramref></returns>
        public Result OnClearPackagedAdjustmentInfo()
        {
            // Blanks the parent adjustment's type, amount, reason, priority and comments, the
            // matching boxes, both checkboxes and the grid data. Each SetControlValue runs only
            // while the earlier ones succeeded, while the checkboxes and the grid are cleared
            // regardless.
            Result result = Result.Success;

            IAdjustment adjustment = (IAdjustment)CompList.GetByID(ADJUSTMENT);
            if (adjustment != null)
            {
                adjustment.AdjustmentTypeSetup.Code = NullDefault.StringDefault;
                adjustment.AdjustmentTypeSetup.LineItemSetupKey = NullDefault.IntDefault;
                adjustment.Amount = decimal.Zero;
                adjustment.Reason.Code = NullDefault.StringDefault;
                adjustment.Priority.Code = NullDefault.StringDefault;
                adjustment.Comments.Text = NullDefault.StringDefault;

                result += SetControlValue(GetDecoratedName(ADJUSTMENT_TYPE_DESC_EDITBOX), NullDefault.StringDefault);
                if (result.IsSuccess)
                    result += SetControlValue(GetDecoratedName(REASON_DESC_EDITBOX), NullDefault.StringDefault);
                if (result.IsSuccess)
                    result += SetControlValue(GetDecoratedName(PRIORITY_DESCRIPTION_EDITBOX), NullDefault.StringDefault);
                if (result.IsSuccess)
                    result += SetControlValue(GetDecoratedName(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX), NullDefault.StringDefault);
                if (result.IsSuccess)
                    result += SetControlValue(GetDecoratedName(BILL_TYPE_EDITBOX), NullDefault.StringDefault);
                SetControlValue(INCLUDE_PENALTY_CHECKBOX, false);
                SetControlValue(INCLUDE_INTERIM_BILLS_CHECKBOX, false);
                GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;
                if (grid != null)
                {
                    grid.ClearData();
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("GridNotFoundOnClearPackagedAdjustmentInfo"));
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnClearPackagedAdjustmentInfo"));
            }
            return result;
        }

        /// <summary>
        /// Reports whether reloading bills would throw away work. The grid is inspected only after
        /// edits were accepted (STATE_GRID_EDITED). Any non-zero amount makes it dirty. Row types
        /// are compared with what a fresh load would write: the specific code for "Specific", blank
        /// for "None". With any other specifier, any row at all makes it dirty.
        /// </summary>
        private Result IsGridDirty(out bool isDirty)
        {
            Result result = Result.Success;
            isDirty = false;
            if (GetStateValue<bool>(STATE_GRID_EDITED))
            {
                GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;
                if (grid != null)
                {
                    DataView dv = grid.Data;
                    if (dv != null)
                    {
                        // Reads the specifier and specific type that GetSearchCriteria saved in
                        // state; OnClickLoadBills calls that method just before this one, so the
                        // rows are compared with the current page values.
                        string adjustmentTypeSpecifier = Converter.CastToString(GetStateValue(STATE_ADJUSTMENT_TYPE_SPECIFIER));
                        var adjustmentType = NullDefault.StringDefault;
                        if (adjustmentTypeSpecifier == "Specific")
                        {
                            adjustmentType = Converter.CastToString(GetStateValue(STATE_SPECIFIC_ADJUSTMENT_TYPE));
                        }
                        if (!isDirty)
                        {
                            decimal adjustmentAmount = NullDefault.DecimalDefault;
                            string rowType = NullDefault.StringDefault;
                            foreach (DataRow row in dv.Table.Rows)
                            {
                                if (row["gcAdjustmentAmount"] != null)
                                {
                                    adjustmentAmount = Converter.ConvertToDecimal(row["gcAdjustmentAmount"]);
                                    if (adjustmentAmount != 0.00M)
                                    {
                                        isDirty = true;
                                    }
                                }
                                rowType = Converter.CastToString(row["gcAdjustmentType"]);
                                if (adjustmentTypeSpecifier == "Specific")
                                {
                                    if (!rowType.Equals(adjustmentType))
                                    {
                                        isDirty = true;
                                    }
                                }
                                else if (adjustmentTypeSpecifier == "None")
                                {
                                    if (!rowType.IsNullOrWhitespace())
                                    {
                                        isDirty = true;
                                    }
                                }
                                else
                                {
                                    isDirty = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("GridNotFoundIsGridDirty"));
                }
            }
            return result;
        }
        /// <summary>
        /// Validates the specific adjustment type, saves the search criteria in state and checks
        /// whether edited work would be lost. A dirty grid, or a failed dirty check, asks for
        /// confirmation and reloads in OnLoadBillsConfirmation. Otherwise the bills load at once
        /// and the Bills tab is selected; the confirmation path does not change tabs.
        /// </summary>
        public Result OnClickLoadBills()
        {
            Result result = Result.Success;
            bool isDirty = false;

            bool isValidSpecificAdjType = false;
            result += ValidateSpecificAdjustmentType(out isValidSpecificAdjType);
            if (result.IsSuccess)
            {
                if (isValidSpecificAdjType)
                {
                    result += GetSearchCriteria();
                    if (result.IsSuccess)
                    {
                        result += IsGridDirty(out isDirty);
                        // A failed IsGridDirty, such as a missing grid, also leads to the
                        // confirmation prompt instead of a silent reload.
                        if (!result.IsSuccess || isDirty)
                        {
                            result += OpenMessageBox(LoadLocalString("LoadGridConfirmation"), CmdShowMessageBox.MessageBoxType.YesNo
                                        , new EventDelegate(OnLoadBillsConfirmation), CmdShowMessageBox.MessageBoxButton.No);
                        }
                        else
                        {
                            result += LoadBillsAndUpdateTotals();
                            if (result.IsSuccess)
                            {
                                result += Page.AddCommand(new CmdSetCurrentTab(TAB_PANE_ID, BILLS_TAB));
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the page's search fields into state for GetLineItems and IsGridDirty. A
        /// last-X-bills value of zero or less only sets a validation message and skips the bill
        /// type lookup. A blank code stores bill type key 1 on the parent and in state; a known
        /// code stores its BillTypeKey.
        /// </summary>
        public Result GetSearchCriteria()
        {
            Result result = Result.Success;
            bool includePenalty = GetControlValContaining<bool>(INCLUDE_PENALTY_CHECKBOX);
            SaveStateValue(STATE_INCLUDE_PENALTY, includePenalty);
            bool includeInterimBills = GetControlValContaining<bool>(INCLUDE_INTERIM_BILLS_CHECKBOX);
            SaveStateValue(STATE_INCLUDE_INTERIM_BILLS, includeInterimBills);
            int lastXBills = Converter.CastToInt(GetControlValue(LAST_X_BILLS_EDITBOX));
            SaveStateValue(STATE_INCLUDE_LASTX_BILLS, lastXBills);
            object specifierVal = GetControlValueContaining(ADJUSTMENT_TYPE_SPECIFIER_DDB);
            // A value that is not a string leaves any previously saved specifier in place.
            if (specifierVal is string)
            {
                SaveStateValue(STATE_ADJUSTMENT_TYPE_SPECIFIER, specifierVal.ToString());
            }

            string specificAdjType = GetControlValue(GetDecoratedName(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX)).ToString();
            SaveStateValue(STATE_SPECIFIC_ADJUSTMENT_TYPE, specificAdjType);

            // for a valid search we need to make sure the required parameters are set.
            if (lastXBills <= 0)
            {
                result += SetLocalValidationMessage(LAST_X_BILLS_EDITBOX, "InvalidLastXBills");
            }
            else
            {
                IAdjustment adjustment = (IAdjustment)CompList.GetByID(ADJUSTMENT);
                if (adjustment != null)
                {
                    IBillType tmpBillType;

                    string billTypeCode = GetControlValue(GetDecoratedName(BILL_TYPE_EDITBOX)).ToString();
                    if (billTypeCode.IsNullOrWhitespace())
                    {
                        adjustment.BillType.BillTypeKey = 1;
                        SaveStateValue(STATE_BILL_TYPE_KEY, adjustment.BillType.BillTypeKey);
                    }
                    else
                    {
                        tmpBillType = NewComponent<IBillType>();
                        // A failed load leaves result failed after key 1 is saved, which stops
                        // OnClickLoadBills before any load.
                        result += tmpBillType.Load<IBillType>(x => x.BillType == billTypeCode);
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            adjustment.BillType.BillTypeKey = tmpBillType.BillTypeKey;
                        }
                        else
                        {
                            //default the bill type to nothing so the load can use the default value instead
                            adjustment.BillType.BillTypeKey = 1;
                        }
                        SaveStateValue(STATE_BILL_TYPE_KEY, adjustment.BillType.BillTypeKey);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reloads only when the first argument reads "YES" in any letter case; a null or empty
        /// argument list does nothing.
        /// </summary>
        public Result OnLoadBillsConfirmation(params object[] args)
        {
            Result result = Result.Success;
            if (args != null && args.Length > 0 && args[0].ToString().ToUpper().Equals("YES"))
            {
                if (result.IsSuccess)
                {
                    result += LoadBillsAndUpdateTotals();
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the edited flag first, so the reloaded grid counts as untouched. Last-X-bills,
        /// bill type and specific adjustment type are then validated in that order, each only after
        /// the previous one passed. The grid is bound and the totals updated only if all three are
        /// valid.
        /// </summary>
        private Result LoadBillsAndUpdateTotals()
        {
            Result result = Result.Success;
            SaveStateValue(STATE_GRID_EDITED, false);

            bool isValid = true;
            result += ValidateLastXBillsChanged(out isValid);
            if (result.IsSuccess)
            {
                if (isValid)
                {
                    result += ValidateBillTypeChange(out isValid);
                    if (result.IsSuccess)
                    {
                        if (isValid)
                        {
                            result += ValidateSpecificAdjustmentType(out isValid);
                            if (result.IsSuccess)
                            {
                                if (isValid)
                                {
                                    result += BindGrid();
                                    // The totals run even when BindGrid failed, so they reflect
                                    // whatever the grid then holds.
                                    result += UpdateTotals();
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        ///Handles invoke of the specific AdjustmentType Popup
        /// </summary>
        /// <returns>Result</returns>
        public Result OnAdjustmentTypePopupSelect()
        {
            // Opens the line item search limited to adjustment setups, starting from the header
            // type box text, and OnAdjustmentTypePopupClose applies the choice. Any exception
            // becomes a FAILEDOperation result.
            Result result = Result.Success;
            try
            {
                string sSearchCode = GetControlValue(GetDecoratedName(ADJUSTMENT_TYPE_EDITBOX)).ToString();
                result += CallChildApplet(LINE_ITEM_SEARCH_APPLET, new EventDelegate(OnAdjustmentTypePopupClose), LineItemSetupTypeIndicator.Adjustments, sSearchCode, true);
            }
            catch
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, LoadLocalString("OperationFailedOnAdjustmentTypePopupSelect"));
            }
            return result;
        }

        /// <summary>
        /// Scans grid rows from the top, remembering the last non-blank gcBillType. At the first
        /// row with the requested line item key it returns that row's bill type, or the remembered
        /// one if the row's own is blank. With rows A ("W"), B (blank) and C (blank), asking for C
        /// returns "W". No matching row or no grid leaves the NullDefault string.
        /// </summary>
        private void FindBillType(int lineItemKey, out string billTypeCode)
        {
            billTypeCode = NullDefault.StringDefault;
            GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;
            if (grid != null)
            {
                string lastBillTypeWithValue = NullDefault.StringDefault;
                foreach (DataRow dr in grid.Data.Table.Rows)
                {
                    if (!Converter.CastToString(dr["gcBillType"]).IsNullOrWhitespace())
                    {
                        lastBillTypeWithValue = Converter.CastToString(dr["gcBillType"]);
                    }

                    int gridLineItemKey = Converter.CastToInt(dr["gcLineItemKey"]);
                    if (gridLineItemKey == lineItemKey)
                    {
                        billTypeCode = Converter.CastToString(dr["gcBillType"]);
                        if (!billTypeCode.IsNullOrWhitespace())
                        {
                            break;
                        }
                        else
                        {
                            billTypeCode = lastBillTypeWithValue;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Limits the cell's adjustment type search to the setups allowed for the edited row's bill
        /// type. The row is found through grid.EditorKey, read as a line item key. With no bill
        /// type, or a bill type that fails to load or has no setups, no popup opens. Exceptions
        /// become a FAILEDOperation result.
        /// </summary>
        public Result OnClickAdjustmentTypeCell()
        {
            Result result = Result.Success;
            try
            {
                string billTypeCode = NullDefault.StringDefault;
                GridState grid = GetControlValueContaining(BILLS_GRID) as GridState;

                int lineItemKey;
                if (grid != null)
                {
                    lineItemKey = Converter.CastToInt(grid.EditorKey);
                    FindBillType(lineItemKey, out billTypeCode);
                }

                IBillType billtype = null;
                result += GetValidAdjustmentTypes(billTypeCode, out billtype);
                if (result.IsSuccess && billtype != null && billtype.BillTypeLineItemSetups.Count > 0)
                {
                    // The allowed setup keys, together with the bill type's billing family, are
                    // passed to the search applet to limit its results.
                    var allowedSetupKeys = new System.Collections.ArrayList();
                    foreach (IBillTypeLineItemSetup setup in billtype.BillTypeLineItemSetups)
                    {
                        allowedSetupKeys.Add(setup.LineItemSetup.LineItemSetupKey);
                    }
                    // The search starts from the value of the control that raised the event.
                    string searchcode = (string)GetControlValue(VContext.SourceID);
                    result += CallChildApplet(LINE_ITEM_SEARCH_APPLET
                                    , new EventDelegate(OnAdjustmentTypeCellPopupClose)
                                    , LineItemSetupTypeIndicator.Adjustments
                                    , searchcode
                                    , true
                                    , billtype.BillingFamily
                                    , allowedSetupKeys
                                    , true);
                }
            }
            catch
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, LoadLocalString("OperationFailedOnClickAdjustmentTypeCell"));
            }
            return result;
        }

        /// <summary>
        /// Sets the selected adjustment type on the edited grid record
        /// when the adjustment type search popup of a grid cell is closed.
        /// </summary>
        /// <param name="arrInfo">params coming in</param>
        /// <returns>Result</returns>
        public Result OnAdjustmentTypeCellPopupClose(params object[] arrInfo)
        {
            // Writes the chosen setup's code and key into the grid's editor record, the row being
            // edited, so the pending edit carries both. ValidateUpdatedGridRows later reads them
            // from the updated row.
            Result result = Result.Success;
            if (arrInfo != null && arrInfo.Length > 0)
            {
                GridState grid = (GridState)arrInfo[0];
                if (grid.SelectedRows.Count > 0)
                {
                    string sCode = Converter.CastToString(grid.SelectedRows[0].Cells["LineItemSetup.Code"].Value);
                    int iLineItemSetupKey = Converter.ConvertToInt32(grid.SelectedRows[0].Cells["LineItemSetup.LineItemSetupKey"].Value);
                    
                    var oGrid = (GridState)GetControlValue(GetDecoratedName(BILLS_GRID));
                    oGrid.SetCellValue("_EDITOR_RECORD_", oGrid.Columns["gcAdjustmentType"], sCode);
                    oGrid.SetCellValue("_EDITOR_RECORD_", oGrid.Columns["gcAdjustmentTypeKey"], iLineItemSetupKey);
                }
            }
            return result;
        }

        /// <summary>
        /// Fills the header adjustment type code and description and sets the parent's
        /// LineItemSetupKey, each step only after the previous one succeeded. A close without a
        /// selection changes nothing.
        /// </summary>
        public Result OnAdjustmentTypePopupClose(params object[] arrInfo)
        {
            Result result = Result.Success;
            if (arrInfo != null && arrInfo.Length > 0)
            {
                GridState grid = (GridState)arrInfo[0];
                if (grid.SelectedRows.Count > 0)
                {
                    string sCode = Converter.CastToString(grid.SelectedRows[0].Cells["LineItemSetup.Code"].Value);
                    string sDescription = Converter.CastToString(grid.SelectedRows[0].Cells["LineItemSetup.Description"].Value);
                    int iLineItemSetupKey = Converter.CastToInt(grid.SelectedRows[0].Cells["LineItemSetup.LineItemSetupKey"].Value);

                    result += SetControlValue(ADJUSTMENT_TYPE_EDITBOX, sCode);
                    if (result.IsSuccess)
                    {
                        result += SetControlValue(ADJUSTMENT_TYPE_DESC_EDITBOX, sDescription);

                    }
                    if (result.IsSuccess)
                    {
                        result += SetLineItemSetupKey(iLineItemSetupKey);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method is called on click of the search button 
        /// in the default adjustment type textbox
        /// </summary>
        /// <returns><paramref name="Result">Result</paramref></returns>
        public Result OnSpecificAdjustmentTypePopupSelect()
        {
            // Without a bill type the search lists every adjustment setup. With one, it is limited
            // to that bill type's billing family and allowed setup keys, and nothing opens if the
            // bill type fails to load or has no setups. Exceptions become a FAILEDOperation
            // result.
            Result result = Result.Success;

            try
            {
                string sSearchCode = GetControlValue(GetDecoratedName(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX)).ToString();
                string billType = GetControlValue(GetDecoratedName(BILL_TYPE_EDITBOX)).ToString();
                if (billType.IsNullOrWhitespace())
                {
                    result += CallChildApplet(LINE_ITEM_SEARCH_APPLET, new EventDelegate(OnSpecificAdjustmentTypePopupClose), LineItemSetupTypeIndicator.Adjustments, sSearchCode, true);
                }
                else
                {
                    IBillType billtype = null;
                    result += GetValidAdjustmentTypes(billType, out billtype);
                    if (result.IsSuccess && billtype != null && billtype.BillTypeLineItemSetups.Count > 0)
                    {
                        var allowedSetupKeys = new System.Collections.ArrayList();
                        foreach (IBillTypeLineItemSetup setup in billtype.BillTypeLineItemSetups)
                        {
                            allowedSetupKeys.Add(setup.LineItemSetup.LineItemSetupKey);
                        }
                        result += CallChildApplet(LINE_ITEM_SEARCH_APPLET
                                        , new EventDelegate(OnSpecificAdjustmentTypePopupClose)
                                        , LineItemSetupTypeIndicator.Adjustments
                                        , sSearchCode
                                        , true
                                        , billtype.BillingFamily
                                        , allowedSetupKeys
                                        , true);
                    }
                }
            }
            catch
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, LoadLocalString("OperationFailedOnSpecificAdjustmentTypePopupSelect"));
            }
            return result;
        }

        /// <summary>
        /// This method is called when the search popup is closed
        /// it sets the control values
        /// to the selected values in the search popup
        /// </summary>
        /// <param name="arrInfo"><paramref name="params">Params</paramref> object</param>
        /// <returns></returns>
        public Result OnSpecificAdjustmentTypePopupClose(params object[] arrInfo)
        {
            // Writes only the code; the description box is not filled here, and
            // ValidateSpecificAdjustmentType checks the code on the next load.
            Result result = Result.Success;
            if (arrInfo != null && arrInfo.Length > 0)
            {
                GridState grid = (GridState)arrInfo[0];
                if (grid.SelectedRows.Count > 0)
                {
                    string sCode = Converter.CastToString(grid.SelectedRows[0].Cells["LineItemSetup.Code"].Value);
                    result += SetControlValue(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX, sCode);
                }
            }
            return result;
        }

        /// <summary>
        /// This method handles the change of adjusted by
        /// If a valid employee id text is entered, the name is gotten and displayed
        /// else the name is made blank and a warning is shown
        /// </summary>
        /// <returns>Result</returns>
        public Result OnAdjustedByChange()
        {
            // An empty employee id clears the name. Otherwise the employee is loaded by id: a
            // match shows the name, no match clears it and sets an invalid-id message, and a
            // failed load clears it.
            Result result = Result.Success;
            string empID = GetControlValue(GetDecoratedName(ADJUSTEDBY_EDITBOX)).ToString();

            if (empID.Length > 0)
            {
                IEmployee employee = (IEmployee)NewComponent("Welririx.Resources.Employee", CurrentUser);
                if (employee != null)
                {
                    employee.EmployeeID = empID;
                    result += employee.LoadByID();
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("EmployeeNullOnAdjustedByChange"));
                }
                if (result.IsSuccess)
                {
                    if (!result.IsNoDataFound)
                    {
                        result += SetControlValue(GetDecoratedName(ADJUSTEDBYNAME_EDITBOX), employee.Name);
                    }
                    else
                    {
                        result += SetControlValue(GetDecoratedName(ADJUSTEDBYNAME_EDITBOX), NullDefault.StringDefault);

                        if (result.IsSuccess)
                        {
                            result += SetLocalValidationMessage(ADJUSTEDBY_EDITBOX, "InvalidEmployeeID");
                        }
                    }
                }
                else
                {
                    result += SetControlValue(GetDecoratedName(ADJUSTEDBYNAME_EDITBOX), NullDefault.StringDefault);
                }
            }
            else
            {
                result += SetControlValue(GetDecoratedName(ADJUSTEDBYNAME_EDITBOX), NullDefault.StringDefault);
            }

            #region ErrorCatch
            // An ambiguous-match code from the load is logged and replaced by Success, and a
            // system search popup then lets the user pick one employee.
            if (result.Code == AMBIGUOUS_MATCH_RESULT_CODE)
            {
                // Logging the exception as we are catching it.
                ServerApplication.LogEntry("OnAdjustByChange", result);
                result = Result.Success;
                // displaying popup search for all results
                result += SystemPopupSearch(" Welririx.Billing.Adjustment", "Adjustment.AdjustedBy.EmployeeID");
            }
            #endregion

            return result;
        }

        /// <summary>
        /// This method is called when the text box
        /// associated with this method is changed.
        /// It sets the sign of the amount correctly
        /// based on the AdjustmentDesignation of the adjustment type
        /// </summary>
        /// <remarks>
        /// Get the adjustment using the ID
        /// and pass it to CheckAmountSign method
        /// </remarks>
        /// <returns>
        /// <para>The <see cref="Result">Result</see> object is returned
        /// with <c>Result.Success</c>
        /// </para>
        /// </returns>
        public Result OnChangeAmount()
        {
            // Always returns Success; the only change is to the sign of the parent's amount,
            // through CheckAmountSign.
            Result result = Result.Success;
            IAdjustment adjustment = CompList.GetByID(ADJUSTMENT) as IAdjustment;
            if (adjustment != null)
            {
                CheckAmountSign(adjustment);
            }
            return result;
        }

        /// <summary>
        /// Based on the AdjustmentDesignation of the adjustment type
        /// this method updates the sign of the amount correctly
        /// </summary>
        /// <param name="adjustment"><see cref="IAdjustment">IAdjustment</see> object</param>
        private void CheckAmountSign(IAdjustment adjustment)
        {
            // Forces the sign from the type's designation: Credit turns 25 or -25 into -25, Debit
            // turns either into 25, and any other designation leaves the amount as entered.
            if (adjustment.AdjustmentTypeSetup.Designation
                .Equals(Converter.CastToString(AdjustmentDesignation.Credit)))
            {
                adjustment.Amount = -Math.Abs(adjustment.Amount);
            }
            else if (adjustment.AdjustmentTypeSetup.Designation
                .Equals(Converter.CastToString(AdjustmentDesignation.Debit)))
            {
                adjustment.Amount = Math.Abs(adjustment.Amount);
            }
        }

        /// <summary>
        /// This method Loads the AdjustmentType description
        /// sets the LineItemSetupKey property value in the 
        /// Adjustment
        /// </summary>
        /// <param name="adjustment"><see cref="IAdjustment">IAdjustment</see> object</param>
        /// <param name="typeControlId">Control ID of the Code Textbox (AdjustmentType) </param>
        /// <param name="descControlId">Control ID of the Description Textbox (AdjustmentType description) </param>
        /// <param name="isValid">sets to true if LineItemSetup Code is valid</param>
        /// <param name="showPopup">if true:show the popup if there are multiple records in the DB<br/>else:only the first record is considered</param>
        /// <returns>
        /// <para>The <see cref="Result">Result</see> object is returned
        /// with <c>Result.Success</c>
        /// and <c>out bool isValid</c>
        /// </para>
        /// </returns>
        private Result LoadAdjustmentTypeRecord(ref IAdjustment adjustment
                                                , string typeControlId
                                                , string descControlId
                                                , out bool isValid
                                                , bool showPopup, bool showLocalValidationMessage = true)
        {
            // Looks up current adjustment-type setups whose code equals the text in typeControlId.
            // One match, or several with showPopup false, takes the first (highest key), rewrites
            // the code, fills the description, sets the key and makes isValid true. Several
            // matches with showPopup true return MultipleAdjustmentTypesFound early. No match sets
            // key 1, clears the description and, unless suppressed, shows a message. A blank box
            // only clears the description.
            Result result = Result.Success;
            isValid = false;
            string sLineItemSetupCode = GetControlValue(GetDecoratedName(typeControlId)).ToString();

            if (sLineItemSetupCode.Length > 0)
            {
                ILineItemSetupCollection lineItemSetupCollection = NewComponent<ILineItemSetupCollection>();
                if (lineItemSetupCollection != null)
                {
                    // If effective date is >= today and it has no end date then its a current
                    // AdjustmentType record
                    DBOperativeCollection andMainCollection = new DBOperativeCollection();
                    andMainCollection.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.Code", ComparisonOperator.IsEqual, sLineItemSetupCode));
                    andMainCollection.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.TypeIndicator", ComparisonOperator.TypeIs, LineItemSetupTypeIndicator.Adjustments));

                    DBOperativeCollection innerOrCollection = new DBOperativeCollection();
                    innerOrCollection.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.EffectiveDate", ComparisonOperator.LessThanEqualTo, DateTime.Now.Date));
                    innerOrCollection.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.EffectiveDate", ComparisonOperator.IsCompMinVal, "null"));

                    // Now add the inner or collection to the main collection
                    andMainCollection.Add(new IDOpNestCollection(innerOrCollection, Concatinator.And, Concatinator.Or));

                    DBOperativeCollection sortOrderBy = new DBOperativeCollection();
                    // The descending key order decides which record sits at index 0 when several
                    // match.
                    sortOrderBy.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.LineItemSetupKey", OrderByDirection.Descending));
                    result += lineItemSetupCollection.Load(andMainCollection, sortOrderBy);

                    ILineItemSetup lineItemSetup;
                    if (result.IsSuccess)
                    {
                        if (lineItemSetupCollection.Count == 1 || (!showPopup && lineItemSetupCollection.Count > 1)) // just one record obtained, or the first one without the popup
                        {
                            lineItemSetup = (ILineItemSetup)lineItemSetupCollection[0];
                            result += SetControlValue(GetDecoratedName(typeControlId), lineItemSetup.Code);

                            if (descControlId != null)
                            {
                                result += SetControlValue(GetDecoratedName(descControlId), lineItemSetup.Description);
                            }
                            // The key goes to the adjustment passed in, which for
                            // ValidateSpecificAdjustmentType is a separate component and not the
                            // parent.
                            adjustment.AdjustmentTypeSetup.LineItemSetupKey = lineItemSetup.LineItemSetupKey;
                            isValid = true;
                        }
                        else
                        {
                            if (showPopup)
                            {
                                // Besides the count, the ambiguous-match result code also leads to
                                // the early MultipleAdjustmentTypesFound return.
                                if (result.Code == AMBIGUOUS_MATCH_RESULT_CODE || lineItemSetupCollection.Count > 1)
                                {
                                    result += new Result(this, ResultCodesApplet.MultipleAdjustmentTypesFound, ResultSeverity.Error, "Load returned multiple adjustment types");
                                    return result;
                                }
                            }
                            adjustment.AdjustmentTypeSetup.LineItemSetupKey = 1;

                            if (descControlId != null)
                            {
                                result += SetControlValue(GetDecoratedName(descControlId), NullDefault.StringDefault);
                            }
                            if (result.IsSuccess)
                            {
                                // ValidateSpecificAdjustmentType passes false here so that it can
                                // choose its own message.
                                if (showLocalValidationMessage)
                                    result += SetLocalValidationMessage(typeControlId, "InvalidAdjustmentTypeGeneral");
                            }
                        }
                    }
                    else
                    {
                        
                        // A failed collection load returns that error with isValid false and the
                        // description cleared.
                        if (descControlId != null)
                        {
                            result += SetControlValue(GetDecoratedName(descControlId), NullDefault.StringDefault);

                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("LineItemSetupNullLoadAdjustmentTypeRecord"));
                }
            }
            else
            {
                
                if (descControlId != null)
                {
                    result += SetControlValue(GetDecoratedName(descControlId), NullDefault.StringDefault);

                }
            }
            return result;
        }

        /// <summary>
        /// Called on change of Adjustment type
        /// Loads the description of the adjustment record from 
        /// the LineItemSetup table and sets the value in the description Textbox
        /// </summary>
        /// <returns>
        /// <para>The <see cref="Result">Result</see> object is returned
        /// with <c>Result.Success</c>
        /// and <c>Result.Failed</c>
        /// </para>
        ///<para> <c>Result.Failure</c>
        ///is returned when more than one adjustment record is returned
        /// or when no adjustment record is returned </para>
        /// </returns>
        public Result OnAdjustmentTypeChange()
        {
            // Looks up the header type with showPopup true. A unique match updates the parent's
            // key. Several matches are logged, the error is replaced by Success and the adjustment
            // type search opens instead. Other failures are returned unchanged.
            Result result = Result.Success;

            IAdjustment adjustment = CompList.GetByID(ADJUSTMENT) as IAdjustment;
            if (adjustment != null)
            {
                bool isValid = false;
                result += LoadAdjustmentTypeRecord(ref adjustment, ADJUSTMENT_TYPE_EDITBOX, ADJUSTMENT_TYPE_DESC_EDITBOX, out isValid, true);
                if (result.IsSuccess && isValid != false)
                {
                    result += SetLineItemSetupKey(adjustment.AdjustmentTypeSetup.LineItemSetupKey);
                }
                else if (result.Code == ResultCodesApplet.MultipleAdjustmentTypesFound)
                {
                    //Logging the exception as we are catching it
                    ServerApplication.LogEntry("OnAdjustmentTypeChange", result);
                    result = Result.Success;
                    result += OnAdjustmentTypePopupSelect();
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnAdjustmentTypeChange"));
            }
            return result;
        }

        /// <summary>
        /// Acts only when the specifier is "Specific"; otherwise isValid stays true. The lookup
        /// uses a new adjustment, so the parent's type key stays unchanged, and it suppresses the
        /// lookup's own message. When a bill type and a type are both present, the type must also
        /// be allowed for that bill type. A blank type is valid, and a type with no bill type is
        /// valid only if it is found.
        /// </summary>
        private Result ValidateSpecificAdjustmentType(out bool isValid, bool showPopup = false)
        {
            Result result = Result.Success;
            isValid = true;

            var adjustmentSpecifierValue = NullDefault.StringDefault;
            object specifierVal = GetControlValueContaining(ADJUSTMENT_TYPE_SPECIFIER_DDB);
            if (specifierVal is string)
            {
                adjustmentSpecifierValue = specifierVal.ToString();
                if (adjustmentSpecifierValue == "Specific")
                {
                    IAdjustment adjustment = NewComponent<IAdjustment>();
                    if (adjustment != null)
                    {
                        result += LoadAdjustmentTypeRecord(ref adjustment, SPECIFIC_ADJUSTMENT_TYPE_EDITBOX, null, out isValid, showPopup, false);
                        if (result.IsSuccess)
                        {
                            string val = GetControlValue(GetDecoratedName(BILL_TYPE_EDITBOX)).ToString();
                            string sAdjustmentType = GetControlValue(GetDecoratedName(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX)).ToString();
                            if (!val.IsNullOrWhitespace() && !sAdjustmentType.IsNullOrWhitespace())
                            {
                                result += ValidateAdjustmentType(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX, val, sAdjustmentType, false, out isValid);
                                if (!isValid)
                                {
                                    // The message is added here because ValidateAdjustmentType was
                                    // called with displayMsg false.
                                    result += Page.AddCommand(new CmdSetValidationMsg(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX, LoadLocalString("InvalidAdjustmentType", sAdjustmentType, val)));
                                }
                            }
                            else
                            {
                                if (sAdjustmentType.IsNullOrWhitespace())
                                {
                                    isValid = true;
                                }
                                else
                                {
                                    if (!isValid)
                                        result += SetLocalValidationMessage(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX, "InvalidAdjustmentTypeGeneral");
                                }
                            }
                        }
                        else
                        {
                            // With showPopup true, a multiple-match error is logged and cleared,
                            // and isValid stays false from the lookup. Callers in this class use
                            // the default false.
                            if (showPopup && result.Code == ResultCodesApplet.MultipleAdjustmentTypesFound)
                            {
                                //Logging the exception as we are catching it
                                ServerApplication.LogEntry("ValidateSpecificAdjustmentType", result);
                                result = Result.Success;
                            }
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullValidateSpecificAdjustmentType"));
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// changes the description of the adjustment reason
        /// when the code is changed
        /// </summary>
        /// <returns><paramref name="Result.Success">Result.Success</paramref></returns>
        public Result OnReasonChange()
        {
            // A blank code clears the description. Otherwise the reason is loaded by code: a match
            // shows its description, no match clears it and sets an invalid-reason message, and a
            // failed load clears it.
            Result result = Result.Success;

            string sAdjustmentReason = GetControlValue(GetDecoratedName(REASON_EDITBOX)).ToString();
            if (!sAdjustmentReason.IsNullOrWhitespace())
            {
                IAdjustmentReason adjustmentReason = (IAdjustmentReason)NewComponent("Welririx.Billing.AdjustmentReason", CurrentUser);
                if (adjustmentReason != null)
                {
                    adjustmentReason.Code = sAdjustmentReason;
                    result += adjustmentReason.LoadByID();
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentReasonNullOnReasonChange"));
                }
                if (result.IsSuccess)
                {
                    if (!result.IsNoDataFound)
                    {
                        result += SetControlValue(GetDecoratedName(REASON_DESC_EDITBOX), adjustmentReason.Description);
                    }
                    else
                    {
                        result += SetControlValue(GetDecoratedName(REASON_DESC_EDITBOX), NullDefault.StringDefault);

                        if (result.IsSuccess)
                        {
                            result += SetLocalValidationMessage(REASON_EDITBOX, "InvalidReason");
                        }
                    }
                }
                else
                {
                    result += SetControlValue(GetDecoratedName(REASON_DESC_EDITBOX), NullDefault.StringDefault);
                }
            }
            else
            {
                result += SetControlValue(GetDecoratedName(REASON_DESC_EDITBOX), NullDefault.StringDefault);
            }
            return result;
        }

        /// <summary>
        /// changes the description of the adjustment Priority
        /// when the code is changed
        /// </summary>
        /// <remarks>
        /// sets the values in the description textbox
        /// </remarks>
        /// <returns>Result</returns>
        public Result OnPriorityChange()
        {
            // Follows the OnReasonChange pattern for the approval priority code and its
            // description box.
            Result result = Result.Success;

            string sApprovalPriority = GetControlValue(GetDecoratedName(PRIORITY_EDITBOX)).ToString();
            if (!sApprovalPriority.IsNullOrWhitespace())
            {
                IApprovalPriority approvalPriority = NewComponent<IApprovalPriority>(CurrentUser);
                if (approvalPriority != null)
                {
                    approvalPriority.Code = sApprovalPriority;
                    result += approvalPriority.LoadByID();
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("ApprovalPriorityNullOnPriorityChange"));
                }
                if (result.IsSuccess)
                {
                    if (!result.IsNoDataFound)
                    {
                        result += SetControlValue(GetDecoratedName(PRIORITY_DESCRIPTION_EDITBOX), approvalPriority.Description);
                    }
                    else
                    {
                        result += SetControlValue(GetDecoratedName(PRIORITY_DESCRIPTION_EDITBOX), NullDefault.StringDefault);

                        if (result.IsSuccess)
                        {
                            result += SetLocalValidationMessage(PRIORITY_EDITBOX, "InvalidPriority");
                        }
                    }
                }
                else
                {
                    result += SetControlValue(GetDecoratedName(PRIORITY_DESCRIPTION_EDITBOX), NullDefault.StringDefault);
                }
            }
            else
            {
                result += SetControlValue(GetDecoratedName(PRIORITY_DESCRIPTION_EDITBOX), NullDefault.StringDefault);
            }
            return result;
        }

        /// <summary>
        /// This method is called when the bills tab is clicked.
        /// It takes the Applet from the bills tab (.ascx file)
        /// </summary>
        /// <returns>Result</returns>
        public Result OnClickBillsTab()
        {
            // Fills the tab named by BILLS_TAB with the bills control; the pane id comes from the
            // control that raised the click.
            Result result = Result.Success;
            result += FillTab(VContext.SourceID, BILLS_TAB, PagePath + BILLS_TAB_PAGE);
            return result;
        }

        /// <summary>
        /// This method is called when the comments tab is clicked.
        /// It takes the Applet from the comments tab (.ascx file)
        /// </summary>
        /// <returns><paramref name="Result">Result</paramref></returns>
        public Result OnClickCommentsTab()
        {
            // The comments tab counterpart of OnClickBillsTab, returning the FillTab result
            // directly.
            return FillTab(VContext.SourceID, COMMENTS_TAB, PagePath + COMMENTS_TAB_PAGE);
        }

        /// <summary>
        /// Loads bill line items using the search values saved by GetSearchCriteria. A last-X-bills
        /// count of zero or less returns Success with a null table, which BindGrid treats as
        /// nothing to show.
        /// </summary>
        private Result GetLineItems(out DataTable dt)
        {
            Result result = Result.Success;

            int numberOfBills = GetStateValue<int>(STATE_INCLUDE_LASTX_BILLS);
            dt = null;
            if (numberOfBills > 0)
            {
                ILineItemCollection lineItemCollection = ServerApplication.NewComponent<ILineItemCollection>();
                int iAccountKey = Converter.CastToInt(GetStateValue(STATE_ACCOUNT_KEY));
                bool includePenalty = GetStateValue<bool>(STATE_INCLUDE_PENALTY);
                bool includeInterimBills = GetStateValue<bool>(STATE_INCLUDE_INTERIM_BILLS);
                int billTypeKey = GetStateValue<int>(STATE_BILL_TYPE_KEY);

                // The account comes from InitView's state value, and the collection fills dt
                // through the ref parameter.
                result += lineItemCollection.LoadLineItemsForAdjustmentPackage(iAccountKey, numberOfBills, includePenalty, includeInterimBills, billTypeKey, ref dt);
            }
            return result;
        }

        /// <summary>
        /// Clears the grid first, so a load replaces the rows instead of adding to them. New rows
        /// get their adjustment type from the specifier, and penalty rows lose their line item
        /// amount when penalties were requested. The designator column is shown only when penalties
        /// were included or the rows hold more than one distinct designator; rows that are all
        /// "Principal" with no penalties hide it.
        /// </summary>
        private Result BindGrid()
        {
            Result result = Result.Success;
            DataTable newResults;

            GridState grid = GetControlValContaining<GridState>(BILLS_GRID);
            if (grid != null)
            {
                result += grid.ClearData();
                if (result.IsSuccess)
                {
                    result += GetLineItems(out newResults);
                    // Zero rows or a null table leave the grid empty after ClearData.
                    if (result.IsSuccess && newResults != null && newResults.Rows.Count > 0)
                    {
                        result += UpdateAdjustmentTypes(ref newResults);

                        if (result.IsSuccess)
                        {
                            bool includePenalty = GetStateValue<bool>(STATE_INCLUDE_PENALTY);
                            if (includePenalty)
                            {
                                string finalTransactionDesignator = NullDefault.StringDefault;
                                foreach (DataRow dr in newResults.Rows)
                                {
                                    finalTransactionDesignator = Converter.CastToString(dr["gcTransactionDesignator"]);
                                    if (finalTransactionDesignator.Equals("Penalty"))
                                    {
                                        dr["gcLineItemAmount"] = DBNull.Value;
                                    }
                                }
                            }

                            result += grid.AddData(newResults, false, false, true);
                            if (result.IsSuccess)
                            {
                                DataView dv = new DataView(newResults);
                                // ToTable(true, column) returns the distinct designator values, so
                                // its row count is the number of different designators.
                                int designatorRowCount = dv.ToTable(true, "gcTransactionDesignator").Rows.Count;
                                bool showtransactionDesignator = (includePenalty || designatorRowCount > 1) ? true : false;
                                // The visibility change is sent to the page and also applied to
                                // the server-side column, so the two match.
                                Page.AddCommand(new CmdChangeGridColumnVisibility(grid.ID, "gcTransactionDesignator", !showtransactionDesignator));
                                grid.Columns["gcTransactionDesignator"].Visible = showtransactionDesignator;
                            }
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, 0, ResultSeverity.Error, "NullGridOnBindGrid");
            }
            return result;
        }

        /// <summary>
        /// When the grid already has rows, merges the new rows into the grid's own table with
        /// preserveChanges true, so rows with matching keys keep the user's edited values, and
        /// returns that table through the ref parameter. An empty grid leaves newResults unchanged;
        /// a missing grid gives an error result.
        /// </summary>
        private Result MergeWithCurrentResults(ref DataTable newResults)
        {
            Result result = Result.Success;

            GridState grid = GetControlValContaining<GridState>(BILLS_GRID);
            if (grid != null)
            {
                DataView current = grid.Data;
                if (current != null)
                {
                    DataTable currentTable = current.Table;
                    if (currentTable.Rows.Count > 0)
                    {
                        //Pass 'true' to preserve changes
                        currentTable.Merge(newResults, true);
                        newResults = currentTable;
                    }
                }
            }
            else
            {
                result += new Result(this, 0, ResultSeverity.Error, "NullGridMergeWithCurrentResults");
            }
            return result;
        }

        /// <summary>
        /// Prefills gcAdjustmentType for every row: "None" blanks it, "Specific" writes the code
        /// from the specific type box, and any other specifier keeps the loaded values. Only the
        /// code column is set here; UpdateGridAdjustmentType writes gcAdjustmentTypeKey when an
        /// edited row validates.
        /// </summary>
        private Result UpdateAdjustmentTypes(ref DataTable dt)
        {
            Result result = Result.Success;
            object specifierVal = GetControlValueContaining(ADJUSTMENT_TYPE_SPECIFIER_DDB);

            if (specifierVal is string)
            {
                string sAdjustmentType = string.Empty;
                string selection = specifierVal.ToString();
                switch (selection)
                {
                    case "None": case "Specific":
                        if (selection == "Specific")
                        {
                            sAdjustmentType = GetControlValue(GetDecoratedName(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX)).ToString();
                        }
                        foreach (DataRow dr in dt.Rows)
                        {
                            dr["gcAdjustmentType"] = sAdjustmentType;
                        }
                        break;
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("AdjTypeNotFoundUpdateAdjustmentTypes"));
            }
            return result;
        }


        /// <summary>
        /// Builds the collection that goes to approval: the parent first, flagged
        /// IsParentAdjustment, then one child for each grid row whose amount differs from
        /// NullDefault.DecimalDefault. Each child gets the account from state, the row's line item
        /// key, amount and adjustment type key, and a designator parsed from the row text, starting
        /// from PrincipalCharge. Once a result fails, no further children are added.
        /// </summary>
        private Result GetAdjustments(out IAdjustmentCollection adjustments)
        {
            Result result = Result.Success;
            adjustments = ServerApplication.NewComponent<IAdjustmentCollection>();

            // Uses the live grid control's state when the control is found, and falls back to the
            // posted grid value otherwise.
            Grid gridObjFound = FindControl(BILLS_GRID) as Grid;
            GridState grid;

            if (gridObjFound != null)
            {
                grid = gridObjFound.State;
            }
            else
            {
                grid = GetControlValContaining<GridState>(BILLS_GRID);
            }

            if (grid != null)
            {
                IAdjustment primary = (IAdjustment)CompList.GetByID(ADJUSTMENT);
                if (primary != null)
                {
                    primary.IsParentAdjustment = true;
                    result += adjustments.Add(primary);
                    if (result.IsSuccess)
                    {
                        DataView dv = grid.Data;
                        if (dv != null)
                        {
                            int iAccountKey = Converter.CastToInt(GetStateValue(STATE_ACCOUNT_KEY));

                            IAdjustment child;
                            foreach (DataRow dr in dv.Table.Rows)
                            {
                                if (result.IsSuccess && Converter.ConvertToDecimal(dr["gcAdjustmentAmount"]) != NullDefault.DecimalDefault)
                                {
                                    child = ServerApplication.NewComponent<IAdjustment>();
                                    // The account key comes from state set by InitView, not from
                                    // the parent adjustment.
                                    child.Account.AccountKey = iAccountKey;
                                    child.TransactionDesignator = TransactionDesignator.PrincipalCharge;
                                    if (dr["gcTransactionDesignator"] != null)
                                    {
                                        // Enum.Parse needs the cell text to match a
                                        // TransactionDesignator member name and throws for any
                                        // other text.
                                        child.TransactionDesignator = (TransactionDesignator)System.Enum.Parse(typeof(TransactionDesignator), Convert.ToString(dr["gcTransactionDesignator"]));
                                    }

                                    child.LineItem.LineItemKey = Converter.ConvertToInt32(dr["gcLineItemKey"]);
                                    child.Amount = Converter.ConvertToDecimal(dr["gcAdjustmentAmount"]);
                                    child.AdjustmentTypeSetup.LineItemSetupKey = Converter.ConvertToInt32(dr["gcAdjustmentTypeKey"]);
                                    result += adjustments.Add(child);
                                }
                            }
                        }
                    }

                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullGetAdjustments"));
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("GridNotFoundGetAdjustments"));
            }
            return result;
        }

        /// <summary>
        /// This method is called when the popup search button is clicked next to the reason txtbox
        /// </summary>
        /// <returns><see cref="Result"/> object is returned</returns>
        public Result OnClickReasonPopup()
        {
            // Opens the generic search for reasons; OnCloseReasonPopup takes the first selected
            // row.
            Result result = Result.Success;
            result += OpenGenericSearchWindow(new EventDelegate(OnCloseReasonPopup), true, true);
            return result;
        }

        /// <summary>
        /// This method is used to set the reason txtbox value when the popup is closed
        /// from the popup search button next to the reason txtbox
        /// </summary>
        /// <param name="p_oParams"><see cref="GridState"/> object</param>
        /// <returns><see cref="Result"/> object is returned</returns>
        public Result OnCloseReasonPopup(params object[] p_oParams)
        {
            // Sets the parent's reason code from the "Code" column, reloads the reason by key and
            // shows its description. A close with no selected row does nothing.
            Result result = Result.Success;
            if (p_oParams != null && p_oParams.Length > 0)
            {
                GridState grid = p_oParams[0] as GridState;
                if (grid != null && grid.SelectedRows.Count > 0)
                {
                    IAdjustment adjustment = CompList.GetByID(ADJUSTMENT) as IAdjustment;
                    if (adjustment != null)
                    {
                        adjustment.Reason.Code = Converter.CastToString(grid.SelectedRows[0].Cells.GetByInternalColumnID("Code").Value);
                        result += adjustment.Reason.LoadByKey();
                        if (result.IsSuccess)
                        {
                            result += SetControlValueContaining(REASON_DESC_EDITBOX, adjustment.Reason.Description);
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnCloseReasonPopup"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method is called when the popup search button is clicked next to the priority txtbox
        /// </summary>
        /// <returns><see cref="Result"/> object is returned</returns>
        public Result OnClickPriorityPopup()
        {
            // Works like the reason popup, with a localized title for priorities.
            Result result = Result.Success;
            result += OpenGenericSearchWindow(new EventDelegate(OnClosePriorityPopup), true, true, LoadLocalString("ApprovalPriorityPopupTitle"));
            return result;
        }

        /// <summary>
        /// This method is used to set the priority txtbox value when the popup is closed
        /// from the popup search button next to the priority txtbox
        /// </summary>
        /// <param name="p_oParams"><see cref="GridState"/> object</param>
        /// <returns><see cref="Result"/> object is returned</returns>
        public Result OnClosePriorityPopup(params object[] p_oParams)
        {
            // Priority counterpart of OnCloseReasonPopup, filling the priority description box.
            Result result = Result.Success;
            if (p_oParams != null && p_oParams.Length > 0)
            {
                GridState grid = p_oParams[0] as GridState;
                if (grid != null && grid.SelectedRows.Count > 0)
                {
                    IAdjustment adjustment = CompList.GetByID(ADJUSTMENT) as IAdjustment;
                    if (adjustment != null)
                    {
                        adjustment.Priority.Code = Converter.CastToString(grid.SelectedRows[0].Cells.GetByInternalColumnID("Code").Value);
                        result += adjustment.Priority.LoadByKey();
                        if (result.IsSuccess)
                        {
                            result += SetControlValueContaining(PRIORITY_DESCRIPTION_EDITBOX, adjustment.Priority.Description);
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnClosePriorityPopup"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Both the save path and the approval-close path use this to choose the single-adjustment
        /// branch.
        /// </summary>
        private bool PackageContainsOnlyOneChild(IAdjustmentCollection adjustments)
        {
            // recall there is at least 2 adjustments, the parent adjustment and 1 child adjustment
            return adjustments.Count == 2;
        }

        /// <summary>
        /// Shows a localized message box for the id. Nothing is shown when the server string table
        /// is absent or the text is empty.
        /// </summary>
        private Result DisplayMessage(string sMsgID)
        {
            Result result = Result.Success;
        
            string sMessage = null;
            if (ServerApplication.Strings != null)
            {
                sMessage = LoadLocalString(sMsgID);
            }
            
            if (result.IsSuccess && sMessage != null && sMessage.Length > 0)
            {
                result += OpenMessageBox(sMessage);
            }

            return result;
        }
        /// <summary>
        /// Sets the default values of the UI controls
        /// </summary>
        /// <returns><paramref name="Result">Result</paramref></returns>
        private Result SetControlsOnLoad()
        {
            // Needs STATE_ACCOUNT_KEY set by InitView. Loads the account, then stamps the parent
            // with the current time, copies the account into it and sets the current user's
            // employee as the adjuster, showing the name. A failed account load skips the parent
            // updates.
            Result result = Result.Success;

            int iAccountKey = Converter.CastToInt(GetStateValue(STATE_ACCOUNT_KEY));
            IAccount account = (IAccount)NewComponent(ACCOUNT_MONIKER, CurrentUser);
            if (account != null)
            {
                account.AccountKey = iAccountKey;
                result += account.LoadByKey();
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AccountNullSetControlsOnLoad"));
            }

            if (result.IsSuccess)
            {
                IAdjustment adjustment = (IAdjustment)CompList.GetByID(ADJUSTMENT);
                if (adjustment != null)
                {
                    adjustment.AdjustmentDateTime = DateTime.Now;

                    // Copies the loaded account into the parent's own Account, so later code reads
                    // the account from the parent.
                    result += adjustment.Account.CopyFrom(account);
                    if (result.IsSuccess)
                    {
                        adjustment.AdjustedBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                        result += SetControlValue(GetDecoratedName(ADJUSTEDBYNAME_EDITBOX), CurrentUser.Employee.Name);
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullSetControlsOnLoad"));
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the localized text for the message id and sets it as the control's validation
        /// message. The control id is used as given, without decoration.
        /// </summary>
        private Result SetLocalValidationMessage(string sControlID, string sMessageID)
        {
            Result result = Result.Success;
            string sMessage = NullDefault.StringDefault;

            sMessage = LoadLocalString(sMessageID);
            result += Page.AddCommand(new CmdSetValidationMsg(sControlID, sMessage));
            return result;
        }

        /// <summary>
        /// This method called when the bill type is changed
        /// only the line item setups associated 
        /// with this bill type are valid to be selected as Adjustment Types
        /// </summary>
        /// <param name="billTypeCode">Bill Type Code</param>
        ///  <param name="billType"> output parameter, the bill type setups are part of this bill type object. This object is returned if its found in the cache.
        /// if its not found, it is assigned to the cache
        ///  </param>
        /// <returns><paramref name="Result">Result</paramref></returns>
        private Result GetValidAdjustmentTypes(string billTypeCode, out IBillType billType)
        {
            // Returns the bill type for a code, from the per-window cache when present, otherwise
            // loaded and then cached. A blank code returns Success with billType null. An unknown
            // code, or a bill type with no line item setups, returns an InvalidBillType error; the
            // empty-setup check also runs for cached entries. A first request for "W" loads and
            // caches it, and a second is served from the cache.
            Result result = Result.Success;
            billType = null;

            if (!billTypeCode.IsNullOrWhitespace())
            {
                // If state holds no dictionary, the cast gives null, and every call then loads
                // from the database without caching.
                System.Collections.Generic.IDictionary<string, IBillType> cache = GetStateValue(STATE_BILL_TYPE_CACHE) as System.Collections.Generic.IDictionary<string, IBillType>;
                if (cache == null || !cache.TryGetValue(billTypeCode, out billType))
                {
                    billType = NewComponent<IBillType>();
                    result += billType.Load<IBillType>(x => x.BillType == billTypeCode);
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        if (cache != null)
                        {
                            cache.Add(billTypeCode, billType);
                            // Saves the dictionary back to state after the new entry is added.
                            SaveStateValue(STATE_BILL_TYPE_CACHE, cache);
                        }
                    }
                    else
                    {
                        // Unknown codes are never cached, so each later request loads them again.
                        result += new Result(this, ResultCodesApplet.InvalidBillType, ResultSeverity.Error, LoadLocalString("CouldNotLoadBillTypeGetValidAdjustmentTypes", billTypeCode));
                        return result;
                    }
                }
                if (billType != null && billType.BillTypeLineItemSetups.Count == 0)
                {
                    result += new Result(this, ResultCodesApplet.InvalidBillType, ResultSeverity.Error, LoadLocalString("NoAdjustmentTypesFoundForThisBillTypeGetValidAdjustmentTypes", billTypeCode));
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the parent adjustment's type key after a type has been picked or looked up; a
        /// missing parent gives ComponentIsNull.
        /// </summary>
        private Result SetLineItemSetupKey(int iLineItemSetupKey)
        {
            Result result = Result.Success;
            IAdjustment adjustment = (IAdjustment)CompList.GetByID(ADJUSTMENT);
            if (adjustment != null)
            {
                adjustment.AdjustmentTypeSetup.LineItemSetupKey = iLineItemSetupKey;
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullSetLineItemSetupKey"));
            }
            return result;
        }

        /// <summary>
        /// When the option is selected, disable/enable the adjustment entry box
        /// </summary>
        /// <returns>Result</returns>
        public Result OnSelectDefaultAdjustmentTypeSpecifier()
        {
            // Shows the specific adjustment type boxes only for "Specific"; "None",
            // "LineItemAdjustmentType" and any other string hide them. A value that is not a
            // string gives NOTFOUNDControl.
            Result result = Result.Success;
            object specifierVal = GetControlValueContaining(ADJUSTMENT_TYPE_SPECIFIER_DDB);
            bool showSpecificAdjustmentType = false;
            string selection = string.Empty;
            if (specifierVal is string)
            {
                selection = specifierVal.ToString();
                switch (selection)
                {
                    case "None": case "LineItemAdjustmentType":
                        showSpecificAdjustmentType = false;
                        break;
                    case "Specific":
                        showSpecificAdjustmentType = true;
                        break;

                }
                result += SetControlAttribute(SPECIFIC_ADJUSTMENT_TYPE_EDITBOX, "Visible", showSpecificAdjustmentType);
                result += SetControlAttribute(SPECIFIC_ADJUSTMENT_TYPE_DESC_EDITBOX, "Visible", showSpecificAdjustmentType);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, LoadLocalString("AdjTypeNotFoundOnSelectDefaultAdjustmentTypeSpecifier"));
            }
            return result;
        }

        /// <summary>
        /// Validation checks for the LastXBills value on the screen, ensures the value provided is less than or equal to
        /// the configured maximum LastXBills value.  
        /// </summary>
        /// <param name="isValid">boolean variable that indicates the validity of the value provided for LastXBills.  
        /// Set to false if the provided value is not valid. Set to true if the provided value is valid.</param>
        /// <returns>Result value</returns>
        public Result ValidateLastXBillsChanged(out bool isValid)
        {
            // Compares the last-X-bills box with the Billing configuration's maximum for packaged
            // adjustment bills. A larger value is replaced by the maximum, with a message and
            // isValid false: a maximum of 12 and an input of 20 leave 12 in the box. A missing
            // configuration or a value within the limit passes. Only the upper limit is checked
            // here; GetSearchCriteria rejects zero or less.
            Result result = Result.Success;
            isValid = true;

            int value = Converter.CastToInt(GetControlValue(GetDecoratedName(LAST_X_BILLS_EDITBOX)));

            Welririx.Core.ConfigurationNew.Derived.Billing.BillingConfig config =
                (Welririx.Core.ConfigurationNew.Derived.Billing.BillingConfig)ServerApplication.ConfigContext.GetConfig("Billing");

            if (config != null)
            {
                if (value > config.MaximumRecords.PackagedAdjustmentBills)
                {
                    isValid = false;
                    string strVal = LoadLocalString("InvalidLastXBillsValue", config.MaximumRecords.PackagedAdjustmentBills.ToString());
                    result += Page.AddCommand(new CmdSetValidationMsg(LAST_X_BILLS_EDITBOX, strVal));
                    result += SetControlValue(GetDecoratedName(LAST_X_BILLS_EDITBOX), config.MaximumRecords.PackagedAdjustmentBills.ToString());
                }
            }

            return result;
        }
        #endregion
   }
}
