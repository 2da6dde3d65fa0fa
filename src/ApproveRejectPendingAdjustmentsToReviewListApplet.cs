namespace Welririx.Billing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;

    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.Core.Business;
    using Welririx.Core.Data;
    using Welririx.Core.Data.Paging;
    using Welririx.Core.Data.Provider.Dialect;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;
    using Welririx.UI.Web.Events;

    /// <summary>
    /// This class is the applet code for the For Review Adjustments
    /// widget, which displays the pending adjustments
    /// list for Approvals and Rejections. It contains all information 
    /// and properties and functionalities for loading list of pending adjustments to 
    /// review of the current login user.
    /// </summary>
    public class ApproveRejectPendingAdjustmentsToReviewListApplet : VisualApplet, IToDoList
    {
        /// <summary>
        /// Filter preference values copied from the user's preferences at the start of each
        /// LoadForReviewAdjustments call. The two Filters builders read them, so they must be
        /// refreshed before those builders run.
        /// </summary>
        private string billingCycle;
        private string adjustmentType;
        private string priority;

        /// <summary>
        /// Moniker of the AdjustmentApproval component
        /// </summary>
        private const string m_AdjustmentApprovalsMoniker = "Welririx.Billing.AdjustmentApprovalCollection";

        /// <summary>
        /// Moniker of the AdjustmentApproval component
        /// </summary>
        private const string m_AdjustmentApprovalMoniker = "Welririx.Billing.AdjustmentApproval";

        /// <summary>
        /// Moniker of the DepositAdjustmentApproval component
        /// </summary>
        private const string m_DepositAdjustmentApprovalsMoniker = "Welririx.Billing.DepositAdjustmentApprovalCollection";

        /// <summary>
        /// Moniker of the DepositAdjustmentApproval component
        /// </summary>
        private const string m_DepositAdjustmentApprovalMoniker = "Welririx.Billing.DepositAdjustmentApproval";

        /// <summary>
        /// Moniker of the Approval Level component
        /// </summary>
        private const string m_ApprovalLevelSetupsMoniker = "Welririx.Billing.ApprovalLevelSetupCollection";

        /// <summary>
        /// Moniker of the AdjustmentPriority applet
        /// </summary>
        private const string m_AdjustmentPriorityApplet = "Welririx.Billing.AdjustmentPriorityApplet";

        /// <summary>
        /// Moniker of the Adjustment component.
        /// </summary>
        private const string AdjustmentMoniker = "Welririx.Billing.Adjustment";

        /// <summary>
        /// Alias of the Adjustment component.
        /// </summary>
        private const string Adjustment = "Adjustment";

        /// <summary>
        /// Moniker of the approval/rejections child applet
        /// </summary>
        private const string m_ApprovalChildApplet = "Welririx.Billing.ApproveRejectPendingAdjustmentsApprovalApplet";

        /// <summary>
        /// State key holding the current PendingAdjustmentsReviewType. LoadForReviewAdjustments and
        /// both amount-band builders read and parse it.
        /// </summary>
        private const string m_svLoadType = "LoadType";
        /// <summary>
        /// State key that holds a grid ID string after InitializeToDoListGrid or
        /// OnClickOpenPendingToReviewAdjustment. After OnClickSetPriority it holds the list of
        /// (key, type) pairs read by OnSetPriorityPopupClose.
        /// </summary>
        private const string m_svGridID = "grdPendingAdjustmentToReviewList";

        /// <summary>
        /// State key for the grid ID saved by OnClickSetPriority, so that OnSetPriorityPopupClose
        /// can reload the same grid once the priority popup returns.
        /// </summary>
        private const string m_GridName = "grdPendingAdjustmentToReview";

       
        /// <summary>
        /// Utility Billing license name
        /// </summary>
        private const string UTILITY_BILLING_LICENSE = "Utility Billing";

        /// <summary>
        /// This enum contains the 2 types of To Review Adjustments load
        /// </summary>
        private enum PendingAdjustmentsReviewType
        {
            /// <summary>
            /// Autoload only own adjustment to review based on human resources approval amount.
            /// </summary>
            LoadOwn = 1,

            /// <summary>
            /// Loads everything that has no approval amount. 
            /// There are several users do these regardless of their approval amount evaluation.
            /// </summary>
            LoadAll = 2
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>ApproveRejectPendingAdjustmentsToReviewListApplet</c> class.
        /// </summary>
        public ApproveRejectPendingAdjustmentsToReviewListApplet()
        {
        }

        #endregion

        #region Methods & Delegates

        /// <summary>
        /// Set DefaultValues
        /// </summary>
        /// <returns>Result Status</returns>
        protected override Result SetDefaultValues()
        {
            // Starts from success and adds the base result, so any base failure stops the
            // registration below.
            Result result = Result.Success;
            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                // Registers the Adjustment component in CompList under the alias "Adjustment".
                // LoadForReviewAdjustments fetches it by that alias and reports a fatal
                // null-component result when it is missing.
                base.CompList.Add(ApproveRejectPendingAdjustmentsToReviewListApplet.AdjustmentMoniker, ApproveRejectPendingAdjustmentsToReviewListApplet.Adjustment);
            }
            
            return result;
        }

        /// <summary>
        /// Cleans up any states that may have been added in the applet.
        /// </summary>
       [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Supress FxCop 3.0")]
        protected override void CleanUpStateSettings()
        {
            // Clears the load type, the grid ID or selected-key list, and the priority grid ID, so
            // that none of them carry into a later use of the applet.
            base.CleanUpStateSettings();
            this.ClearStateValue(m_svLoadType);
            this.ClearStateValue(m_svGridID);
            this.ClearStateValue(m_GridName);
        }

        /// <summary>
        /// Initializes the view with the own adjustments to review load type.
        /// </summary>
        /// <returns>Result status of the operation.</returns>
        public override Result InitView()
        {
            Result result = Result.Success;

            // Without a stored load type LoadForReviewAdjustments loads nothing and returns a null
            // pager, so this default is what makes the first grid fill show rows.
            this.SaveStateValue(ApproveRejectPendingAdjustmentsToReviewListApplet.m_svLoadType, PendingAdjustmentsReviewType.LoadOwn);

            return result;            
        }

        /// <summary>
        /// This method contains functionalities to initialize the 
        /// Applet loading.
        /// </summary>
        /// <returns>Result status of the operation.</returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            // Adds no behaviour of its own; it only passes the base initial-load result through.
            result += base.InitialLoad();

            return result;
        }

        /// <summary>
        /// This method contains functionalities to load own adjustments to review.
        /// </summary>
        /// <returns>Result status of the operation.</returns>
        public Result OnClickLoadOwnPendingToReviewAdjustment(string p_sGridId)
        {
            Result result = Result.Success;

            // Switches to own-review mode. The account band builder then fetches the user's
            // next-below approval level and uses its amount as each band's lower limit, and
            // GetForReviewAdjustments receives false as its last argument.
            this.SaveStateValue(ApproveRejectPendingAdjustmentsToReviewListApplet.m_svLoadType, PendingAdjustmentsReviewType.LoadOwn);
            if (result.IsSuccess)
            {
                // Reloads straight away so the grid reflects the new load type, using the saved
                // filters and the new band rules.
                result += this.ReloadToDoListGrid(p_sGridId);
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to load all adjustments to review.
        /// </summary>
        /// <returns>Result status of the operation.</returns>
        public Result OnClickLoadAllPendingToReviewAdjustment(string p_sGridId)
        {
            Result result = Result.Success;

            // Switches to all-review mode. The next-below amount is not looked up, so each band
            // keeps its default lower limit, and GetForReviewAdjustments receives true as its last
            // argument.
            this.SaveStateValue(ApproveRejectPendingAdjustmentsToReviewListApplet.m_svLoadType, PendingAdjustmentsReviewType.LoadAll);
            if (result.IsSuccess)
            {
                result += this.ReloadToDoListGrid(p_sGridId);
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to approve a pending adjustment to review.
        /// </summary>
        /// <returns>Result status of the operation.</returns>
        public Result OnClickApprovePendingToReviewAdjustment(string p_sGridId)
        {
            Result result = Result.Success;

            // Reads the posted grid state for the given grid ID. When it is null the method does
            // nothing and returns success.
            object oGrid = this.GetControlValueContaining(p_sGridId);
            if (oGrid != null)
            {
                // Direct cast: the control value is expected to be a GridState, and any other type
                // throws.
                GridState gsToReviewList = (GridState)oGrid;
                // Approval needs at least one selected row; with none, a localized "invalid
                // selection" message is shown instead.
                if (gsToReviewList.SelectedRows.Count > 0)
                {
                    // Approves every selected row, whether it is an account or a deposit
                    // adjustment; the composite key of each row decides which one.
                    result += this.ApproveRejectAdjustments(gsToReviewList, ApprovalStatus.ADJUSTMENT_STATUS_APPROVED);
                }
                else
                {
                    result += this.DisplayMessage("INVALIDSelectionforAPPROVE");
                }

                if (result.IsSuccess)
                {
                    // The reload also runs after the empty-selection message if showing it
                    // succeeded. It repopulates the grid and clears the selection.
                    result += this.ReloadToDoListGrid(p_sGridId);
                }
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to reject a pending adjustment to review.
        /// </summary>
        /// <returns>Result status of the operation.</returns>
        public Result OnClickRejectPendingToReviewAdjustment(string p_sGridId)
        {
            Result result = Result.Success;

            // Mirrors the approve handler but passes the rejected status.
            // ApproveRejectAccountAdjustment and ApproveRejectDepositAdjustment treat any status
            // other than approved as a rejection.
            object oGrid = this.GetControlValueContaining(p_sGridId);
            if (oGrid != null)
            {
                GridState gsToReviewList = (GridState)oGrid;
                if (gsToReviewList.SelectedRows.Count > 0)
                {
                    result += this.ApproveRejectAdjustments(gsToReviewList, ApprovalStatus.ADJUSTMENT_STATUS_REJECTED);
                }
                else
                {
                    // Shown when nothing is selected; the grid is still reloaded afterwards if the
                    // message succeeded.
                    result += this.DisplayMessage("INVALIDSelectionforREJECT");
                }

                if (result.IsSuccess)
                {
                    result += this.ReloadToDoListGrid(p_sGridId);
                }
            }

            return result;
        }
        
        /// <summary>
        /// This method contains functionalities to open an adjustment to pending.
        /// </summary>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Supress FxCop 3.0")]
        public Result OnClickOpenPendingToReviewAdjustment(string p_sGridId)
        {
            // selectedKey stays null when the grid is missing or has no selection, and that null
            // blocks the popup below.
            Result result = Result.Success;
            object selectedKey = null;

            //Retrieve info from the GridState
            object oGrid = this.GetControlValueContaining(p_sGridId);
            if (oGrid != null)
            {
                GridState gsToReviewList = (GridState)oGrid;
                if (gsToReviewList.SelectedRows.Count > 0)
                {
                    // Records the key column as the zoom column before the popup opens. Only the
                    // first selected row is used, even though the grid allows multiple selection.
                    gsToReviewList.LastZoomColumn = "ToReviewAdjustmentApprovalKey";
                    // Reads the composite key, for example "A_123" for an account approval or
                    // "D_45" for a deposit approval, built by PreparePagedDataForGrid.
                    selectedKey = gsToReviewList.SelectedRows[0].Cells["ToReviewAdjustmentApprovalKey"].Value;
                }
                else
                {
                    result += this.DisplayMessage("INVALIDSelectionforOPEN");
                }
            }

            // Opens the popup only when no message failed and a row key was read.
            if (result.IsSuccess && selectedKey != null)
            {
                // Saves the grid ID so OnApproveRejectPopupClose can find the grid again when the
                // popup closes.
                this.SaveStateValue(m_svGridID, p_sGridId);
                // The child applet receives the composite key string as its first argument and the
                // grid ID as its second.
                String[] oParams = new String[] { Converter.CastToString(selectedKey), p_sGridId };
                // Registers OnApproveRejectPopupClose as the callback, so the list is reloaded
                // after the popup decides.
                result += this.CallChildApplet(m_ApprovalChildApplet, new EventDelegate(OnApproveRejectPopupClose), oParams);
            }

            return result;
        }
        
        /// <summary>
        /// Handles the event which occurs when the approve/reject popup is closed
        /// This method used to reload the to review adjustments grid.
        /// </summary>
        /// <param name="p_parameters">Parameter list</param>
        /// <returns>Result status of the operation</returns>
        public Result OnApproveRejectPopupClose(params object[] p_parameters)
        {
            Result result = Result.Success;

            //Retrieve grid key            
            object oGrid = this.GetStateValue(m_svGridID);
            // Reloads only when a grid ID was saved under m_svGridID; with no saved value nothing
            // is reloaded and success is returned.
            if (oGrid != null)
            {
                // Converts the saved state value to a string and uses it as the grid ID for the
                // reload.
                string gridId = Converter.CastToString(oGrid);
                result += this.ReloadToDoListGrid(gridId);                
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to initialize the 
        /// To Do list grid control. The Welririx.UI.Web.Controls.Grid
        /// is responsible for setting up columns for the grid.
        /// </summary>
        /// <param name="p_grid">Target grid object</param>
        /// <param name="p_user">Current user</param>
        /// <param name="p_parameters">List of parameters from control</param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Supress FxCop 3.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Supress FxCop 3.0")]
        public Result InitializeToDoListGrid(Grid p_grid, IAccessUser p_user, StringDictionary p_parameters)
        {
            Result result = Result.Success;

            //Declare grid
            Grid toReviewAdjustments = p_grid;
            // The grid ID is always overwritten with a fixed value whatever grid is passed in.
            // That value is saved to state further down for later reloads.
            toReviewAdjustments.ID = "grdAdjustmentsToReview";

            //Initialize grid columns
            toReviewAdjustments.Columns.Clear();
            // Multi-select lets Approve, Reject and Set Priority act on several rows in one
            // command, while Open and zoom use a single row.
            toReviewAdjustments.MultiSelect = true;

            // Create the ToReviewAdjustmentApprovalKey column
            string sPatrAdjAppKey = this.LoadLocalString("ToReviewAdjustmentApprovalKey");
            // Hidden key column for the composite "type_key" string, for example "A_123". It is
            // filled by PreparePagedDataForGrid, not by the query.
            GridColumn columnPatrAdjAppKey = new GridColumn("ToReviewAdjustmentApprovalKey", sPatrAdjAppKey);
            columnPatrAdjAppKey.DataType = DataType.Text;
            columnPatrAdjAppKey.HideAlways = true;
            columnPatrAdjAppKey.ToolTip = sPatrAdjAppKey;
            toReviewAdjustments.Columns.Add(columnPatrAdjAppKey);
            // Makes the composite key the grid's key column, so GridState.SelectedKey in
            // ZoomToDoListGrid returns that string.
            toReviewAdjustments.KeyColumn = "ToReviewAdjustmentApprovalKey";

            // Create the Account Key column
            string sAccountKey = this.LoadLocalString("AccountKey");
            GridColumn columnAccountKey = new GridColumn("AccountKey", sAccountKey);
            // Hidden integer column that is only the zoom key for the account number column below.
            columnAccountKey.DataType = DataType.Integer;
            columnAccountKey.HideAlways = true;
            columnAccountKey.ToolTip = sAccountKey;
            columnAccountKey.SortProviderAs = "Adjustment.Account.AccountKey";
            toReviewAdjustments.Columns.Add(columnAccountKey);

            // Create the Account Number column
            GridColumn columnAccNumber = new GridColumn("AccountNumber", this.LoadLocalString("AccountNumber"));
            columnAccNumber.DataType = DataType.Text;
            columnAccNumber.Width = new System.Web.UI.WebControls.Unit(125, System.Web.UI.WebControls.UnitType.Pixel);
            columnAccNumber.ToolTip = this.LoadLocalString("AccountNumberTooltip");
            columnAccNumber.ZoomAccessID = 36321; // Utility Account Inquiry
            // Clicking an account number opens the account information viewer with the row's
            // hidden AccountKey.
            columnAccNumber.ZoomColumn = "AccountKey";
            columnAccNumber.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
            columnAccNumber.SortProviderAs = "Adjustment.Account.Number";
            toReviewAdjustments.Columns.Add(columnAccNumber);

            // Create the LineItemKey column
            string sLiKey = this.LoadLocalString("LineItemKey");
            GridColumn columnLiKey = new GridColumn("LineItemKey", sLiKey);
            // Hidden key used only as the zoom key of the LineItem column.
            columnLiKey.DataType = DataType.Key;
            columnLiKey.HideAlways = true;
            columnLiKey.SortProviderAs = "Adjustment.LineItem.LineItemKey";
            columnLiKey.ToolTip = sLiKey;
            toReviewAdjustments.Columns.Add(columnLiKey);

            // Create the LineItem column
            string sLi = this.LoadLocalString("LineItem");
            GridColumn columnLineItem = new GridColumn("LineItem", sLi);
            columnLineItem.DataType = DataType.Text;
            columnLineItem.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            columnLineItem.ToolTip = sLi;
            // Clicking a line item opens the line item viewer with the row's hidden LineItemKey.
            columnLineItem.ZoomColumn = "LineItemKey";
            columnLineItem.Zoom = "Welririx.Billing.ManageLineItemInfoviewerApplet";
            columnLineItem.SortProviderAs = "Adjustment.LineItem.LineItemSetup.Code";
            toReviewAdjustments.Columns.Add(columnLineItem);

            // Create Bill column
            GridColumn columnBillId = new GridColumn("Bill", this.LoadLocalString("Bill"));
            columnBillId.DataType = DataType.Text;
            columnBillId.Width = new System.Web.UI.WebControls.Unit(40, System.Web.UI.WebControls.UnitType.Pixel);
            columnBillId.ToolTip = this.LoadLocalString("BillTooltip");
            // The bill column zooms on its own value. PreparePagedDataForGrid blanks a bill value
            // of "1", so those rows show an empty cell.
            columnBillId.ZoomColumn = "Bill";
            columnBillId.Zoom = "Welririx.Billing.BillInfoViewerApplet";
            columnBillId.SortProviderAs = "Adjustment.LineItem.Bill.BillNumber";
            toReviewAdjustments.Columns.Add(columnBillId);

            // Create the BillType column
            string sType = this.LoadLocalString("BillType");
            GridColumn columnType = new GridColumn("BillType", sType);
            columnType.DataType = DataType.Text;
            columnType.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            columnType.ToolTip = sType;
            // "BillType" is not a provider path. The custom sort function in
            // InitializeToDoListGrid turns it into a free-form order-by term.
            columnType.SortProviderAs = "BillType";
            // Sorting on this column goes through the server, so the ApplySortFunction set further
            // down is what orders it.
            columnType.SortMethod = GridColumnSortMethod.ServerSideSorting;
            toReviewAdjustments.Columns.Add(columnType);

            // Create AdjustmentKey column
            string sAdjustment = this.LoadLocalString("AdjustmentKey");
            GridColumn columnAdjustment = new GridColumn("AdjustmentKey", sAdjustment);
            // Hidden account adjustment key, used as the zoom key of the Amount column. For
            // deposit rows PreparePagedDataForGrid moves the real key to DepositAdjustmentKey_PATR
            // and stores 1 here.
            columnAdjustment.DataType = DataType.Key;
            columnAdjustment.HideAlways = true;
            columnAdjustment.ToolTip = sAdjustment;
            toReviewAdjustments.Columns.Add(columnAdjustment);

            //create DepositAdjustmentKey_PATR column
            string sDepositAdjustment = this.LoadLocalString("DepositAdjustmentKey");
            // Hidden derived column added by AddDerivedColumns. ZoomToDoListGrid reads it for rows
            // whose key starts with "D".
            GridColumn columnDepAdjustment = new GridColumn("DepositAdjustmentKey_PATR", sDepositAdjustment);
            columnDepAdjustment.DataType = DataType.Key;
            columnDepAdjustment.HideAlways = true;
            columnDepAdjustment.ToolTip = sAdjustment;
            toReviewAdjustments.Columns.Add(columnDepAdjustment);
            
            // Create Amount column
            GridColumn columnAmount = new GridColumn("Amount", this.LoadLocalString("Amount"));
            columnAmount.DataType = DataType.Numeric;
            columnAmount.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal;
            columnAmount.DecimalPlaces = 2;
            columnAmount.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            columnAmount.ToolTip = this.LoadLocalString("AmountTooltip");
            columnAmount.ZoomAccessID = 34400; // Zoom AccessID of Adjustment Infoviewer
            // Amount zooms into the adjustment info viewer through the hidden AdjustmentKey, under
            // the named zoom rule; for deposit rows that cell holds the placeholder 1.
            columnAmount.ZoomColumn = "AdjustmentKey";
            columnAmount.Zoom = "Welririx.Billing.AdjustmentInfoviewerApplet";
            columnAmount.ZoomRule = "OnToDoListOpenInfoviewers";
            columnAmount.SortProviderAs = "Adjustment.Amount";
            toReviewAdjustments.Columns.Add(columnAmount);

            // Create Approval Amount column - hidden
            GridColumn columnApprovalAmount = new GridColumn("ApprovalAmount", this.LoadLocalString("ApprovalAmount"));
            columnApprovalAmount.DataType = DataType.Numeric;
            columnApprovalAmount.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal;
            columnApprovalAmount.DecimalPlaces = 2;
            // Approval amount is kept in the data but always hidden from the user.
            columnApprovalAmount.HideAlways = true;
            columnApprovalAmount.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            columnApprovalAmount.ToolTip = this.LoadLocalString("ApprovalAmountTooltip");
            columnApprovalAmount.SortProviderAs = "Adjustment.ApprovalAmount";
            toReviewAdjustments.Columns.Add(columnApprovalAmount);

            // Create the Priority column
            string sPriority = this.LoadLocalString("Priority");
            GridColumn columnPriority = new GridColumn("Priority", sPriority);
            columnPriority.DataType = DataType.Text;
            columnPriority.Width = new System.Web.UI.WebControls.Unit(110, System.Web.UI.WebControls.UnitType.Pixel);
            columnPriority.ToolTip = sPriority;
            columnPriority.SortProviderAs = "Adjustment.Priority";
            // Priority is sorted on the server through the Adjustment.Priority provider path.
            columnPriority.SortMethod = GridColumnSortMethod.ServerSideSorting;
            toReviewAdjustments.Columns.Add(columnPriority);

            // Create Adjustments Count column
            string sAdjustmentCount = this.LoadLocalString("AdjustmentsCount");
            GridColumn columnAdjustmentCount = new GridColumn("AdjustmentsCount", sAdjustmentCount);
            // Hidden count used only by PreparePagedDataForGrid to relabel multi-adjustment
            // account rows as "Package"; sorting on it is disabled.
            columnAdjustmentCount.DataType = DataType.Key;
            columnAdjustmentCount.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.None;
            columnAdjustmentCount.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            columnAdjustmentCount.ToolTip = sAdjustmentCount;
            columnAdjustmentCount.HideAlways = true;
            columnAdjustmentCount.SortMethod = GridColumnSortMethod.None;
            toReviewAdjustments.Columns.Add(columnAdjustmentCount);

            // Create Type column
            GridColumn columnSourceType = new GridColumn("SourceType", this.LoadLocalString("Type"));
            columnSourceType.DataType = DataType.Text;
            columnSourceType.Width = new System.Web.UI.WebControls.Unit(70, System.Web.UI.WebControls.UnitType.Pixel);
            columnSourceType.ToolTip = this.LoadLocalString("TypeTooltip");
            columnSourceType.SortMethod = GridColumnSortMethod.None;
            toReviewAdjustments.Columns.Add(columnSourceType);
                                    
            // The billing cycle column is added only when the Utility Billing server license was
            // purchased. Its header and tooltip are fixed English text, and the column is always
            // hidden.
            if (this.CurrentUser.HasPurchasedServerLicense(ApproveRejectPendingAdjustmentsToReviewListApplet.UTILITY_BILLING_LICENSE))
            {
                GridColumn column = new GridColumn("BillingCycle", "Billing Cycle");
                column.DataType = DataType.Text;
                column.Width = new System.Web.UI.WebControls.Unit(110, System.Web.UI.WebControls.UnitType.Pixel);
                column.ToolTip = "Billing Cycle";
                column.HideAlways = true;
                column.SortProviderAs = "AdjustmentApproval.Adjustment.Account.BillingCycle";
                toReviewAdjustments.Columns.Add(column);
            }

            // Create Adjustment Type column
            GridColumn columnAdjustmentType = new GridColumn("AdjustmentType", this.LoadLocalString("AdjType"));
            columnAdjustmentType.DataType = DataType.Text;
            columnAdjustmentType.Width = new System.Web.UI.WebControls.Unit(100, System.Web.UI.WebControls.UnitType.Pixel);
            columnAdjustmentType.ToolTip = this.LoadLocalString("AdjTypeTooltip");
            // Sorts by the adjustment type setup code rather than by the displayed text.
            columnAdjustmentType.SortProviderAs = "Adjustment.AdjustmentTypeSetup.Code";
            toReviewAdjustments.Columns.Add(columnAdjustmentType);
            
            // Create Reason column
            GridColumn columnReason = new GridColumn("Reason", this.LoadLocalString("Reason"));
            columnReason.DataType = DataType.Text;
            columnReason.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            columnReason.ToolTip = this.LoadLocalString("ReasonTooltip");
            columnReason.SortProviderAs = "Adjustment.Reason.Code";
            toReviewAdjustments.Columns.Add(columnReason);
            
            // Create Submitted By column
            GridColumn columnSubmittedBy = new GridColumn("SubmittedBy", this.LoadLocalString("SubmittedBy"));
            columnSubmittedBy.DataType = DataType.Text;
            columnSubmittedBy.Width = new System.Web.UI.WebControls.Unit(100, System.Web.UI.WebControls.UnitType.Pixel);
            columnSubmittedBy.ToolTip = this.LoadLocalString("SubmittedByTooltip");
            // Sorting by Submitted By orders on the employee ID path, not on the displayed name.
            columnSubmittedBy.SortProviderAs = "SubmittedBy.EmployeeID";
            toReviewAdjustments.Columns.Add(columnSubmittedBy);

            // Column to hold submission date/time, default sort by on date
            GridColumn columnSubmissionDateTime = new GridColumn("SubmissionDateTime", this.LoadLocalString("SubmissionDateTime"));
            columnSubmissionDateTime.DataType = DataType.Date; // NOTE: that the data type of the data column must match this
            columnSubmissionDateTime.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.Timestamp;
            columnSubmissionDateTime.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            columnSubmissionDateTime.ToolTip = this.LoadLocalString("SubmissionDateTimeTooltip");
            toReviewAdjustments.Columns.Add(columnSubmissionDateTime);
            // Default ordering is newest submission first, because SortAscending is false and the
            // sort column is the submission timestamp.
            columnSubmissionDateTime.SortProviderAs = "SubmissionDateTime";
            toReviewAdjustments.SortColumn = "SubmissionDateTime";
            toReviewAdjustments.SortAscending = false;

            // Column to hold the submission comments
            string sSubmissionComments = this.LoadLocalString("SubmissionComments");
            GridColumn columnSubmissionComments = new GridColumn("SubmissionComments", sSubmissionComments);
            columnSubmissionComments.DataType = DataType.Text;
            columnSubmissionComments.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            // Comments are shown through the HTML editor, and sorting on them is turned off.
            columnSubmissionComments.UseHTMLEditor = true;
            columnSubmissionComments.ToolTip = this.LoadLocalString("SubmissionCommentsTooltip");
            columnSubmissionComments.SortMethod = GridColumnSortMethod.None;
            toReviewAdjustments.Columns.Add(columnSubmissionComments);

            // Create the Approval/Reject Status column.
            // Borrow Last Action fieldname from the prepayment adjustments widget.
            string sLastActionTitle = this.LoadLocalString("LastActionTitle");
            // Status column built from the raw Status code by PreparePagedDataForGrid. Sorting
            // uses the raw "Status" field, not the display text.
            Welririx.UI.Web.Controls.GridColumn columnStatus = new Welririx.UI.Web.Controls.GridColumn("DisplayStatus_PATR", sLastActionTitle);
            columnStatus.DataType = Welririx.UI.Web.Controls.DataType.Text;
            columnStatus.Width = new System.Web.UI.WebControls.Unit(75, System.Web.UI.WebControls.UnitType.Pixel);
            columnStatus.ToolTip = sLastActionTitle;
            // Rendered as HTML because a rejected row's display text carries a font colour tag.
            columnStatus.ShowAsHTML = true;
            columnStatus.SortProviderAs = "Status";
            toReviewAdjustments.Columns.Add(columnStatus);
                       

            // ##### --------------- Fill Datasource -----------------#####   
            DataTablePager forReviewAdjustments = null;

            // Retrieve list of pending AdjustmentApproval/adjustments to review/approve for current login user
            result += this.LoadForReviewAdjustments(out forReviewAdjustments);

            // Save the grid ID state for later use (adjustments to approve/reject grid)
            this.SaveStateValue(ApproveRejectPendingAdjustmentsToReviewListApplet.m_svGridID, toReviewAdjustments.ID);

            // Associate grid headers with data columns (using the sort provider).
            if (result.IsSuccess && forReviewAdjustments != null)
            {
                // Replaces the pager's sort function so each grid sort field becomes a provider
                // operative, with BillType handled separately.
                forReviewAdjustments.ApplySortFunction
                    = (fields) => forReviewAdjustments.ApplySort(fields,
                            sortField =>
                            {
                                // BillType has no provider path, so it becomes a free-form
                                // order-by fragment instead.
                                if (sortField.Field == "BillType") // the sortfield in the grid isn't tied to the data column name, so handle specifically here
                                {
                                    var sortfield = "BillType";
                                    // When BillType is not the first of several sort fields it is
                                    // prefixed with a comma. For example fields
                                    // [SubmissionDateTime, BillType] produce ",BillType", while
                                    // [BillType, Priority] or [BillType] alone produce "BillType".
                                    if (fields.Length > 1)
                                        if (fields[0].Field != "BillType")
                                            sortfield = "," + sortfield;
                                    // The free-form term carries the requested direction and is
                                    // marked case-insensitive.
                                    return new IDOpFreeForm(sortfield)
                                            {
                                                OrderBy = sortField.Direction,
                                                IsCaseInsensitive = true
                                            };
                                }
                                // Every other sort field uses its SortProviderAs path through the
                                // default conversion.
                                return sortField.ConvertToOperative();
                            });
                               
                // Binds the pager to the grid only when the load succeeded and returned a pager;
                // otherwise the grid keeps its columns with no data.
                result += toReviewAdjustments.AddData(forReviewAdjustments);
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to zoom in 
        /// to an item in the To Do list grid control.
        /// </summary>
        /// <param name="p_sGridId">Grid Id whose item needs to be zoomed in.</param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Supress FxCop 3.0")]
        public Result ZoomToDoListGrid(string p_sGridId)
        {
            Result result = Result.Success;

            // Accepts only a GridState value; any other control value, or null, leaves the method
            // with success and no viewer opened.
            object oObject = this.GetControlValueContaining(p_sGridId);
            if (oObject != null)
            {
                if (oObject is GridState)
                {
                    GridState gsState = (GridState)oObject;
                    if (gsState.SelectedRows.Count > 0)
                    {
                        // SelectedKey comes from the grid's KeyColumn, so it is the composite
                        // "type_key" string.
                        object selectedKey = gsState.SelectedKey;

                        if (selectedKey != null)
                        {
                            string patradjappkey = Converter.CastToString(selectedKey);
                            // Searches the selected rows for the one whose composite key equals
                            // SelectedKey, so that the correct row's hidden key cells are read.
                            foreach (GridState.GridRow dr in gsState.SelectedRows)
                            {
                                if (Converter.CastToString(dr.Cells["ToReviewAdjustmentApprovalKey"].Value).Equals(patradjappkey))
                                {
                                    // Splits the key on the underscore. For example "D_45" gives
                                    // ["D", "45"], and a key without an underscore gives one part
                                    // and opens nothing.
                                    String[] patKeytype = Converter.CastToString(selectedKey).Split('_');
                                    if (patKeytype.Length > 1)
                                    {
                                        // A "D" prefix marks a deposit row; any other prefix is
                                        // treated as an account adjustment.
                                        if (patKeytype[0].Equals(Converter.CastToString('D')))
                                        {
                                            object daAdjustment = dr.Cells["DepositAdjustmentKey_PATR"].Value;
                                            if (daAdjustment != null)
                                            {
                                                // Deposit rows zoom through
                                                // DepositAdjustmentKey_PATR, because their
                                                // AdjustmentKey cell holds the placeholder 1.
                                                gsState.LastZoomColumn = "DepositAdjustmentKey_PATR";
                                                int depositAdjustmentKey = Converter.CastToInt(daAdjustment);
                                                this.CallChildApplet("Welririx.Billing.DepositAdjustmentInfoviewerApplet", null, depositAdjustmentKey);
                                            }
                                        }
                                        else
                                        {
                                            // Account rows open the adjustment info viewer with
                                            // the AdjustmentKey cell. A null cell opens nothing.
                                            object accountAdjustment = dr.Cells["AdjustmentKey"].Value;
                                            if (accountAdjustment != null)
                                            {
                                                int adjustmentKey = Converter.CastToInt(accountAdjustment);
                                                this.CallChildApplet("Welririx.Billing.AdjustmentInfoviewerApplet", null, adjustmentKey);
                                            }
                                        }
                                    }
                                    // Stops after the first matching row whether or not a viewer
                                    // opened, so one zoom opens at most one viewer.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to validate this applet.
        /// NOTE: This is a legacy stub of the "Update()" method.
        ///       Use the "UpdateToDoListGrid()" method instead
        /// </summary>
        /// <returns>Result status of the operation.</returns>
        public Result OnValidate()
        {
            // Always succeeds, because the list offers no editable cells to validate.
            Result result = Result.Success;
            // nothing to validate due to read-only 
            // as it is same page as Adjustment approval list
            return result;
        }
        

        /// <summary>
        /// This method contains functionalities to populate the 
        /// To Do list action commands.
        /// </summary>
        /// <param name="p_commands">Command menu items</param>
        /// <returns>Result status of the operation.</returns>
        public Result PopulateToDoListActionCommands(MenuCommandCollection p_commands)
        {
            // Each command pairs a menu label with the name of a public handler method of this
            // class, so a renamed handler has to be renamed here as well.
            Result result = Result.Success;

            // Declare menu commands
            p_commands.Add(new MenuCommand("Load", "OnClickLoadOwnPendingToReviewAdjustment"));
            p_commands.Add(new MenuCommand("Load All", "OnClickLoadAllPendingToReviewAdjustment"));
            p_commands.Add(new MenuCommand("Approve", "OnClickApprovePendingToReviewAdjustment"));
            p_commands.Add(new MenuCommand("Reject", "OnClickRejectPendingToReviewAdjustment"));
            p_commands.Add(new MenuCommand("Open", "OnClickOpenPendingToReviewAdjustment"));
            // Set Priority opens the priority popup for the selected rows; the priority change
            // itself happens in OnSetPriorityPopupClose.
            p_commands.Add(new MenuCommand("Set Priority", "OnClickSetPriority"));

            return result;
        }

        /// <summary>
        /// This method contains functionalities to open the Adjustment Priority
        /// child applet.
        /// </summary>
        /// <param name="p_sGridId">Grid Id where the priority to be set is coming from</param>
        /// <returns>Result status of the operation.</returns>
        public Result OnClickSetPriority(string p_sGridId)
        {
            Result result = Result.Success;

            // Reads the posted grid state; with no grid the method returns success and opens
            // nothing.
            object oGrid = this.GetControlValueContaining(p_sGridId);
            if (oGrid != null)
            {
                GridState gsToReviewList = (GridState)oGrid;
                // Collects one (numeric key, type letter) pair per selected row so that the popup
                // callback can load the matching approval record.
                IList<KeyValuePair<Int32, String>> selectedRows = new List<KeyValuePair<Int32, String>>();
                foreach (GridState.GridRow drSelected in gsToReviewList.SelectedRows)
                {
                    var selectedKey = drSelected.Cells["ToReviewAdjustmentApprovalKey"].Value;
                    var patAdjKeytype = Converter.CastToString(selectedKey).Split('_');
                    // Splits the composite key, so "A_123" becomes (123, "A") and "D_45" becomes
                    // (45, "D"). Each selected key must contain an underscore for index 1 to
                    // exist.
                    selectedRows.Add(new KeyValuePair<int, string>(Converter.ConvertToInt32(patAdjKeytype[1]), patAdjKeytype[0]));
                }

                if (selectedRows.Count > 0)
                {
                    // Stores the pair list in the m_svGridID slot, replacing any grid ID saved
                    // there, and stores the grid ID under m_GridName.
                    this.SaveStateValue(m_svGridID, selectedRows);
                    this.SaveStateValue(m_GridName, p_sGridId);
                    // Opens the priority popup with OnSetPriorityPopupClose as the callback, which
                    // applies the chosen code to the stored rows.
                    result += this.CallChildApplet(m_AdjustmentPriorityApplet, new EventDelegate(OnSetPriorityPopupClose));
                }
                else
                {
                    // Shown when no row is selected, and then no popup opens.
                    result += this.DisplayMessage("INVALIDSelectionforPriority");
                }

                if (result.IsSuccess)
                {
                    // Reloads and clears the selection right after the popup is requested. The
                    // stored pair list remains, and the callback reloads again after it updates
                    // the rows.
                    result += this.ReloadToDoListGrid(p_sGridId);
                }
            }

            return result;
        }
                
        /// <summary>
        /// This method contains functionalities to set the priority when returning from the 
        /// Adjustment Priority child applet.
        /// </summary>
        /// <param name="p_parameters">Parameter list</param>
        /// <returns>Result status of the operation</returns>
        public Result OnSetPriorityPopupClose(params object[] p_parameters)
        {
            Result result = Result.Success;

            // With no parameters returned, nothing is updated and the grid is not reloaded.
            if (p_parameters.Length > 0)
            {
                // The first parameter is taken as the new priority code.
                string newPriority = Converter.CastToString(p_parameters[0]);

                //Retrieve adjustment approval keys          
                IList<KeyValuePair<Int32, String>> selectedRows = this.GetStateValue(m_svGridID) as IList<KeyValuePair<Int32, String>>;

                // Relies on OnClickSetPriority having stored the pair list under m_svGridID before
                // the popup opened.
                foreach (KeyValuePair<Int32, String> selectedRow in selectedRows)
                {
                    // A "D" type letter routes the row to the deposit adjustment approval
                    // component; every other letter goes to the account adjustment approval
                    // component.
                    if (selectedRow.Value.Equals(Converter.CastToString('D')))
                    {
                        // handle deposits;
                        IDepositAdjustmentApproval dapComponent = ServerApplication.NewComponent<IDepositAdjustmentApproval>();
                        // Loads the deposit approval record by the numeric part of the composite
                        // key.
                        dapComponent.DepositAdjustmentApprovalKey = selectedRow.Key;
                        Result loadResult = dapComponent.LoadByKey();
                        result += loadResult;
                        // Updates only when the load succeeded and found the record. Each row's
                        // result is added to the total and the loop moves on to the next row
                        // whatever happened.
                        if (loadResult.IsSuccess && !loadResult.IsNoDataFound)
                        {
                            // The priority is set on the linked deposit adjustment, not on the
                            // approval record, and that adjustment is then saved.
                            dapComponent.DepositAdjustment.Priority.Code = newPriority;
                            result += dapComponent.DepositAdjustment.Update();
                        }
                    }
                    else
                    {
                        // Assign new priority to adjustment approval key
                        IAdjustmentApproval apComponent = ServerApplication.NewComponent<IAdjustmentApproval>();
                        apComponent.AdjustmentApprovalKey = selectedRow.Key;
                        Result loadResult = apComponent.LoadByKey();
                        result += loadResult;
                        if (loadResult.IsSuccess && !loadResult.IsNoDataFound)
                        {
                            // The account branch likewise writes the code to the linked
                            // adjustment's priority and saves the adjustment.
                            apComponent.Adjustment.Priority.Code = newPriority;
                            result += apComponent.Adjustment.Update();
                        }
                    }
                }

                // Reloads the grid whose ID OnClickSetPriority saved under m_GridName; a missing
                // or blank ID skips the reload.
                string sToReviewGridId = this.GetStateValue(m_GridName) as string;
                if (!String.IsNullOrWhiteSpace(sToReviewGridId))
                {
                    result += this.ReloadToDoListGrid(sToReviewGridId);
                }
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to reload 
        /// the To Do list grid control.
        /// </summary>
        /// <param name="p_gridId">Grid Id whose item needs to be zoomed in.</param>
        /// <param name="p_gsState">Grid state that needs to be reloaded.</param>
        /// <param name="p_user">Current user</param>
        /// <param name="p_parameters">List of parameters from control</param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Supress FxCop 3.0")]
        public Result UpdateToDoListGrid(String p_gridId, GridState p_gsState, IAccessUser p_user, StringDictionary p_parameters)
        {
            // Framework entry point for refreshing the grid: it reloads the data with the current
            // load type and filters into the given grid state, the same way ReloadToDoListGrid
            // does for a looked-up grid.
            Result result = Result.Success;

            // Update grid data
            DataTablePager forReviewAdjustments = null;

            // Retrieve list of pending AdjustmentApproval/adjustments to review/approve for current login user
            result += this.LoadForReviewAdjustments(out forReviewAdjustments);


            // Associate grid headers with data columns (using the sort provider).
            if (result.IsSuccess && forReviewAdjustments != null)
            {
                // Replaces the grid data and then clears the selection, so no selection is left on
                // rows that were replaced.
                result += p_gsState.AddData(forReviewAdjustments);
                result += p_gsState.ClearSelections();

            }
            return result;
        }

        #region Helper Methods

        /// <summary>
        /// This method contains functionalities to approve or reject the selected pending adjustments
        /// </summary>
        /// <param name="pGsToReviewList">Grid state object containing all the adjustments to be resolved.</param>
        /// <param name="pEStatus">Approval or rejection status</param>
        /// <returns>Result status of the operation</returns>
        private Result ApproveRejectAdjustments(GridState pGsToReviewList, ApprovalStatus pEStatus)
        {
            Result result = Result.Success;

            // Handles each selected row in turn. A failure on one row is added to the result and
            // the loop still continues with the rest.
            foreach (GridState.GridRow dr in pGsToReviewList.SelectedRows)
            {
                var selectedKey = dr.Cells["ToReviewAdjustmentApprovalKey"].Value;
                // Rows whose key cell is null are skipped.
                if (selectedKey != null)
                {
                    var patKeyType = Converter.CastToString(selectedKey).Split('_');
                    // Keys without an underscore are skipped. For "D_45" the deposit path receives
                    // 45, and for "A_123" the account path receives 123.
                    if (patKeyType.Length > 1)
                    {
                        if (patKeyType[0].Equals(Converter.CastToString('D')))
                        {
                            result += this.ApproveRejectDepositAdjustment(
                                        Converter.CastToInt(patKeyType[1]),
                                        pEStatus);
                        }
                        else
                        {
                            result += this.ApproveRejectAccountAdjustment(
                                        Converter.CastToInt(patKeyType[1]), 
                                        pEStatus);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to approve/reject a pending adjustment object in the datasource.
        /// </summary>
        /// <param name="p_iSelectedKey">Selected adjustment key to approve/reject.</param>
        /// <param name="p_eStatus">Approval or rejection status</param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Supress FxCop 3.0")]
        private Result ApproveRejectAccountAdjustment(int p_iSelectedKey, ApprovalStatus p_eStatus)
        {
            Result result = Result.Success;

            //Instantiate approval component
            IAdjustmentApproval adjAppr = (IAdjustmentApproval)this.NewComponent(ApproveRejectPendingAdjustmentsToReviewListApplet.m_AdjustmentApprovalMoniker, this.CurrentUser);
            // A missing component gives a fatal null-component result and nothing is approved or
            // rejected.
            if (adjAppr != null)
            {
                //Populate component for reset operation
                adjAppr.AdjustmentApprovalKey = p_iSelectedKey;
                // The approval record is loaded by key; a record that is not found leaves the
                // adjustment untouched.
                result += adjAppr.LoadByKey();

                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    // When the linked adjustment is already approved or rejected, the result is
                    // replaced, not combined, with a warning built from the "AlreadyApproved"
                    // local string.
                    if (adjAppr.Adjustment.Status == ApprovalStatus.ADJUSTMENT_STATUS_APPROVED
                        || adjAppr.Adjustment.Status == ApprovalStatus.ADJUSTMENT_STATUS_REJECTED)
                    {
                        result = new Result(
                            0L,
                            ResultSeverity.Warning,
                            ServerApplication.Strings.LoadLocalString("AlreadyApproved", this));
                    }

                    // The approval or rejection runs only while the result still reports success
                    // after that check.
                    if (result.IsSuccess)
                    {
                        // Approved status calls the approve operation; any other status passed in
                        // calls the reject operation.
                        if (p_eStatus == ApprovalStatus.ADJUSTMENT_STATUS_APPROVED)
                        {
                            result += adjAppr.ApprovePendingAdjustment();
                        }
                        else
                        {
                            result += adjAppr.RejectPendingAdjustment();
                        }
                    }
                }
            }
            else
            {
                result += new Result(
                    this,
                    ResultCodesApplet.NULLComponent,
                    ResultSeverity.Fatal,
                    "AdjustmentApproval component is null in ApproveRejectAccountAdjustment().");
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to approve/reject a pending deposit adjustment object in the datasource.
        /// </summary>
        /// <param name="p_iSelectedKey">Selected PATRDeposit adjustment key to approve/reject.</param>
        /// <param name="p_eStatus">Approval or rejection status</param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Supress FxCop 3.0")]
        private Result ApproveRejectDepositAdjustment(int p_iSelectedKey, ApprovalStatus p_eStatus)
        {
            Result result = Result.Success;

            //Instantiate approval component
            IDepositAdjustmentApproval depAdjAppr = (IDepositAdjustmentApproval)this.NewComponent(ApproveRejectPendingAdjustmentsToReviewListApplet.m_DepositAdjustmentApprovalMoniker, this.CurrentUser);
            // Same flow as ApproveRejectAccountAdjustment, but with the deposit approval component
            // and deposit adjustment status.
            if (depAdjAppr != null)
            {
                //Populate component for reset operation
                depAdjAppr.DepositAdjustmentApprovalKey = p_iSelectedKey;
                result += depAdjAppr.LoadByKey();

                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    // Checks the deposit adjustment's status and replaces the result with the
                    // "AlreadyApproved" warning when it is already approved or rejected.
                    if (depAdjAppr.DepositAdjustment.Status == ApprovalStatus.ADJUSTMENT_STATUS_APPROVED
                        || depAdjAppr.DepositAdjustment.Status == ApprovalStatus.ADJUSTMENT_STATUS_REJECTED)
                    {
                        result = new Result(
                            0L,
                            ResultSeverity.Warning,
                            ServerApplication.Strings.LoadLocalString("AlreadyApproved", this));
                    }

                    if (result.IsSuccess)
                    {
                        // Approved status calls the deposit approve operation; any other status
                        // calls the deposit reject operation.
                        if (p_eStatus == ApprovalStatus.ADJUSTMENT_STATUS_APPROVED)
                        {
                            result += depAdjAppr.ApprovePendingDepositAdjustment();
                        }
                        else
                        {
                            result += depAdjAppr.RejectPendingDepositAdjustment();
                        }
                    }
                }
            }
            else
            {
                result += new Result(
                    this,
                    ResultCodesApplet.NULLComponent,
                    ResultSeverity.Fatal,
                    "DepositAdjustmentApproval component is null in ApproveRejectDepositAdjustment().");
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to get the DataTablePager object
        /// of PATR AdjustmentApproval/adjustments to review of the current login user.
        /// </summary>
        /// <param name="forReviewAdjustments">
        /// Out parameter, DataTablePager object that will hold the list of pending 
        /// adjustment to review list given the filter.</param>
        /// <returns>Result status of the operation.</returns>
        private Result LoadForReviewAdjustments(out DataTablePager forReviewAdjustments)
        {
            Result result = Result.Success;
            // The pager stays null unless every step succeeds. Callers test for null before
            // binding it to a grid.
            forReviewAdjustments = null;

            // Instantiate IAdjustment component
            IAdjustment adjustment = this.CompList.GetByID(ApproveRejectPendingAdjustmentsToReviewListApplet.Adjustment) as IAdjustment;
            // Uses the Adjustment component registered in SetDefaultValues, which supplies the
            // advanced-approval setting and runs the final query.
            if (adjustment != null)
            {
                object objLoadType = this.GetStateValue(ApproveRejectPendingAdjustmentsToReviewListApplet.m_svLoadType);
                // With no load type in state, nothing is loaded and success is returned with a
                // null pager.
                if (objLoadType != null)
                {
                    var isAdvanceApprovalRequired = adjustment.IsAdvancedApprovalRequired;
                    // The stored enum value is turned into a string and parsed back, so a saved
                    // LoadOwn gives "LoadOwn" and then PendingAdjustmentsReviewType.LoadOwn again.
                    PendingAdjustmentsReviewType loadType = (PendingAdjustmentsReviewType)Enum.Parse(typeof(PendingAdjustmentsReviewType), Converter.CastToString(objLoadType));
                    bool isLoadOwn = loadType == PendingAdjustmentsReviewType.LoadOwn;
                    DBOperativeCollection whereForReviewAdjustments = new DBOperativeCollection();
                    DBOperativeCollection whereForReviewDepositAdjustments = new DBOperativeCollection();
                    // Copies the filter preferences into fields, because the two Filters builders
                    // called next read those fields rather than taking parameters.
                    this.billingCycle = this.CurrentUser.Preferences.Get(MyDorverenAdjustmentsToReviewFilterApplet.BillingCycle) as string;
                    this.adjustmentType = this.CurrentUser.Preferences.Get(MyDorverenAdjustmentsToReviewFilterApplet.AdjustmentType) as string;
                    this.priority = this.CurrentUser.Preferences.Get(MyDorverenAdjustmentsToReviewFilterApplet.Priority) as string;

                    // Builds the preference criteria separately for account and deposit
                    // adjustments; each builder returns an empty collection when no preference is
                    // set.
                    result += this.ConstructDBOperativeWhereForReviewAdjustmentFilters(out whereForReviewAdjustments);
                    result += this.ConstructDBOperativeWhereForReviewDepositAdjustmentFilters(out whereForReviewDepositAdjustments);

                    // if advanced approval is not required, restrict the list
                    // to the approval amount ranges of the current login user
                    if (result.IsSuccess && !isAdvanceApprovalRequired)
                    {
                        DBOperativeCollection whereForReviewAdjustmentsPend = new DBOperativeCollection();
                        DBOperativeCollection whereForReviewDepositAdjustmentsPend = new DBOperativeCollection();
                        // The amount bands depend on the load type: LoadOwn adds a next-below
                        // lower limit, while LoadAll keeps each band's default lower limit.
                        result += this.ConstructDBOperativeWhereForReviewAdjustment(out whereForReviewAdjustmentsPend, isLoadOwn);
                        if (result.IsSuccess)
                        {
                            // The deposit bands are built only after the account bands succeed.
                            result += this.ConstructDBOperativeWhereForReviewDepositAdjustment(out whereForReviewDepositAdjustmentsPend);
                        }
                        // combine the adjustments/deposit filter with the adjustments/deposit pend filter
                        if (whereForReviewAdjustments.Count > 0)
                        {
                            whereForReviewAdjustments.Add(
                                new IDOpNestCollection(
                                    whereForReviewAdjustmentsPend,
                                    Concatinator.AND,
                                    Concatinator.AND));
                        }
                        else
                        {
                            whereForReviewAdjustments = whereForReviewAdjustmentsPend;
                        }

                        // Same combination step for the deposit criteria.
                        if (whereForReviewDepositAdjustments.Count > 0)
                        {
                            whereForReviewDepositAdjustments.Add(
                                new IDOpNestCollection(
                                    whereForReviewDepositAdjustmentsPend,
                                    Concatinator.AND,
                                    Concatinator.AND));
                        }
                        else
                        {
                            whereForReviewDepositAdjustments = whereForReviewDepositAdjustmentsPend;
                        }
                    }

                    // Retrieve AdjustmentApproval/adjustments to review/approve of 
                    // the current login user given the filter specified
                    if (result.IsSuccess)
                    {
                        // Runs the query with the account and deposit criteria. The last argument
                        // is true for LoadAll and false for LoadOwn.
                        result += adjustment.GetForReviewAdjustments(ref forReviewAdjustments, whereForReviewAdjustments, whereForReviewDepositAdjustments, !isLoadOwn);
                        if (result.IsSuccess)
                        {
                            forReviewAdjustments.AfterPage += new EventHandler<PagerEventArgs>(GridAfterPageEvent);
                            // add and fill the derived display columns, also for every later page
                            this.translateDataTablePagerColumns(forReviewAdjustments);
                        }
                    }
                }
            }
            else
            {
                // Reports a fatal result when the Adjustment component was not registered, leaving
                // the pager null.
                result += new Result(
                    this,
                    ResultCodesApplet.NULLComponent,
                    ResultSeverity.Fatal,
                    "Adjustment component is null in LoadForReviewAdjustments().");
            }

            return result;
        }

        /// <summary>
        /// Runs after the pager loads another page and adds the derived columns and row values to
        /// it, just as the first page gets them in LoadForReviewAdjustments.
        /// </summary>
        private void GridAfterPageEvent(object sender, Welririx.Core.Data.Paging.PagerEventArgs e)
        {
            // Casts the pager in the event arguments to a DataTablePager before passing it on.
            DataTablePager tablePager = e.Pager as DataTablePager;
            this.translateDataTablePagerColumns(tablePager);
        }

        /// <summary>
        /// Adds any missing derived columns, rewrites each row of the current page, then accepts
        /// the changes so the edits are committed to the rows.
        /// </summary>
        private void translateDataTablePagerColumns(DataTablePager dataTablePager)
        {
            AddDerivedColumns(dataTablePager);
            // Works row by row over the rows currently in the pager, that is, the loaded page.
            for(int index = 0; index < dataTablePager.Rows.Count; index ++)
            {
                var dr = dataTablePager.Rows[index];
                PreparePagedDataForGrid(dr);
            }
            dataTablePager.AcceptChanges();
        }

        /// <summary>
        /// Adds each derived column only when it is not already present, so the method can run
        /// again for every page without adding duplicate columns.
        /// </summary>
        private static void AddDerivedColumns(DataTablePager dataTablePager)
        {
            if (dataTablePager.Columns.IndexOf("ToReviewAdjustmentApprovalKey") < 0)
            {
                // Composite key column as a string, for example "A_123".
                dataTablePager.Columns.Add(new DataColumn("ToReviewAdjustmentApprovalKey", typeof(string)));
            }
            if (dataTablePager.Columns.IndexOf("DepositAdjustmentKey_PATR") < 0)
            {
                // Receives the real key of deposit rows, which PreparePagedDataForGrid moves out
                // of AdjustmentKey.
                dataTablePager.Columns.Add(new DataColumn("DepositAdjustmentKey_PATR", typeof(long)));
            }
            if (dataTablePager.Columns.IndexOf("Type") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("Type", typeof(string)));
            }
            if (dataTablePager.Columns.IndexOf("DisplayStatus_PATR") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("DisplayStatus_PATR", typeof(string)));
            }
        }

        /// <summary>
        /// Fills the derived cells of one row from the raw query columns TRANTABLE,
        /// AdjustmentApprovalKey, AdjustmentKey, SourceType, AdjustmentsCount, Status and Bill. It
        /// must run once per row, because a second pass on a deposit row would copy the placeholder
        /// 1 into DepositAdjustmentKey_PATR.
        /// </summary>
        private static void PreparePagedDataForGrid(DataRow dr)
        {
            string sTranType = Convert.ToString(dr["TRANTABLE"]);
            // Composite key made from the transaction table letter and the approval key. For
            // example TRANTABLE "D" with AdjustmentApprovalKey 45 gives "D_45". All split logic in
            // this class depends on this format.
            dr["ToReviewAdjustmentApprovalKey"] = sTranType + '_' + Convert.ToString(dr["AdjustmentApprovalKey"]);
            // Only "A" is treated as an account row; every other TRANTABLE value is treated as a
            // deposit row.
            if (sTranType == "A")
            {
                dr["Type"] = "Account";
            }
            else
            {
                dr["Type"] = "Deposit";
                // For deposit rows the key is moved to the deposit column and AdjustmentKey is set
                // to 1, so the account zoom on Amount never receives a deposit key.
                dr["DepositAdjustmentKey_PATR"] = dr["AdjustmentKey"];
                dr["AdjustmentKey"] = 1;
            }
            // An account row backed by more than one adjustment is shown as "Package". For example
            // a count of 3 gives "Package", while a count of 1 stays "Account".
            if (Converter.CastToString(dr["SourceType"]) == "Account"
                && Converter.ConvertToInt32(dr["AdjustmentsCount"]) > 1)
            {
                dr["SourceType"] = "Package";
            }
            // Maps the raw status codes R, S and E to display text; any other code leaves
            // DisplayStatus_PATR unset.
            if (Convert.ToString(dr["Status"]) == "R")
            {
                // Rejected rows use a font tag, which the grid shows because the status column has
                // ShowAsHTML set.
                dr["DisplayStatus_PATR"] = "<font color=red>Rejected</font>";
            }
            else if (Convert.ToString(dr["Status"]) == "S")
            {
                dr["DisplayStatus_PATR"] = "Submitted";
            }
            else if (Convert.ToString(dr["Status"]) == "E")
            {
                dr["DisplayStatus_PATR"] = "Pre-Approved";
            }
            //Show a bill value of 1 as blank
            if (dr["Bill"].ToString().Equals("1"))
            {
                // The comparison uses the cell's string form, so only a value that prints as "1"
                // is cleared.
                dr["Bill"] = string.Empty;
            }
        }
        

        /// <summary>
        /// This method contains functionalities to build the filter criteria
        /// (priority, billing cycle and adjustment type) for account adjustments to review.
        /// </summary>
        /// <param name="whereForReviewAdjustments">
        /// Out parameter, criteria built from the current login user's filter preferences.
        /// </param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Supress FxCop 3.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Supress FxCop 3.0")]
        private Result ConstructDBOperativeWhereForReviewAdjustmentFilters(out DBOperativeCollection whereForReviewAdjustments)
        {
            // Each criterion is added only when its preference field is non-empty, so with no
            // preferences the collection stays empty.
            Result result = Result.Success;
            whereForReviewAdjustments = new DBOperativeCollection();

            // Priority is matched exactly against the Adjustment.Priority provider path.
            if (!String.IsNullOrEmpty(this.priority))
            {
                whereForReviewAdjustments.Add(
                    new IDOperativeByCommonID(
                        "Billing",
                        "Adjustment.Priority",
                        ComparisonOperator.IsEqualTo,
                        priority));
            }

            // Billing cycle is matched exactly against the account's BillingCycle provider path.
            if (!String.IsNullOrEmpty(this.billingCycle))
            {
                whereForReviewAdjustments.Add(
                    new IDOperativeByCommonID(
                        "Billing",
                        "Adjustment.Account.BillingCycle",
                        ComparisonOperator.IsEqualTo,
                        this.billingCycle));
            }
            if (!String.IsNullOrEmpty(this.adjustmentType))
            {
                // Single quotes are doubled before the value is embedded in a literal; for example
                // O'Neil becomes O''Neil.
                string sAdjustmentType = this.adjustmentType.Replace("'", "''");
                // When other criteria were already added, the free-form fragment carries its own
                // leading " AND "; when it is the only criterion it is added bare.
                if (whereForReviewAdjustments.Count > 0)
                {
                    // The fragment is the dialect's RenderUpperExpression output for the
                    // LINEITEMSETUP3.LINEITEM column and the quoted adjustment type.
                    whereForReviewAdjustments.Add(
                       new IDOpFreeForm(
                            String.Format(" AND  {0}", 
                            Dialect.Current.RenderUpperExpression(" LINEITEMSETUP3.LINEITEM", String.Format("'{0}' ", sAdjustmentType)))));
                }
                else
                {
                    whereForReviewAdjustments.Add(
                            new IDOpFreeForm(
                            Dialect.Current.RenderUpperExpression(" LINEITEMSETUP3.LINEITEM", String.Format("'{0}' ", sAdjustmentType))));
                }
            }
            return result;
        }

        
        /// <summary>
        /// This method contains functionalities to build the filter criteria
        /// (priority, billing cycle and adjustment type) for deposit adjustments to review.
        /// </summary>
        /// <param name="whereForReviewDepositAdjustments">
        /// Out parameter, criteria built from the current login user's filter preferences.
        /// </param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Supress FxCop 3.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Supress FxCop 3.0")]
        private Result ConstructDBOperativeWhereForReviewDepositAdjustmentFilters(out DBOperativeCollection whereForReviewDepositAdjustments)
        {
            Result result = Result.Success;
            whereForReviewDepositAdjustments = new DBOperativeCollection();
            // Same priority and billing cycle preferences as the account builder, applied to
            // DepositAdjustment paths.
            if (!String.IsNullOrEmpty(this.priority))
            {
                whereForReviewDepositAdjustments.Add(
                    new IDOperativeByCommonID(
                        "Billing",
                        "DepositAdjustment.Priority",
                        ComparisonOperator.IsEqualTo,
                        priority));
            }
            if (!String.IsNullOrEmpty(this.billingCycle))
            {
                whereForReviewDepositAdjustments.Add(
                    new IDOperativeByCommonID(
                        "Billing",
                        "DepositAdjustment.Account.BillingCycle",
                        ComparisonOperator.IsEqualTo,
                        this.billingCycle));
            }
            // For deposits the adjustment type is matched as an operative on the type setup code
            // rather than through a free-form fragment.
            if (!String.IsNullOrEmpty(this.adjustmentType))
            {
                whereForReviewDepositAdjustments.Add(
                    new IDOperativeByCommonID(
                        "Billing",
                        "DepositAdjustment.AdjustmentTypeSetup.Code",
                        ComparisonOperator.IsEqualTo,
                        this.adjustmentType));
            }
            return result;
        }

        /// <summary>
        /// This method contains functionalities to build, per adjustment line item setup,
        /// the amount range criteria that the current login user's approval levels allow
        /// for account adjustments to review.
        /// </summary>
        /// <param name="whereForReviewAdjustments">
        /// Out parameter, criteria restricting the account adjustments to review.
        /// </param>
        /// <param name="isLoadOwn">Whether only the user's own adjustments are loaded.</param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Supress FxCop 3.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Supress FxCop 3.0")]
        private Result ConstructDBOperativeWhereForReviewAdjustment(out DBOperativeCollection whereForReviewAdjustments, bool isLoadOwn)
        {
            // Returns an empty collection when no band can be built for any line item; the
            // fallback further down then adds a key -1 criterion.
            Result result = Result.Success;
            whereForReviewAdjustments = new DBOperativeCollection();

            //Fields
            bool evalNextBelowAmount = NullDefault.BoolDefault;
            int highAccessApprovalSetupKey = NullDefault.IntDefault;
            int nextBelowApprovalSetupKey = NullDefault.IntDefault;
            int lineItemSetupKey = NullDefault.IntDefault;
            decimal highAccessAmount = NullDefault.DecimalDefault;
            decimal nextBelowAmount = NullDefault.DecimalDefault;
            
            string sModIDBilling = "Billing";

            // The approval collection supplies the approval amount for each line item and approval
            // level pair.
            IAdjustmentApprovalCollection apComponents = ServerApplication.NewComponent<IAdjustmentApprovalCollection>(this.CurrentUser);
            if (apComponents != null)
            {
                // Retrieve the approval level setups of the current login user
                IApprovalLevelSetupCollection alsComponents = ServerApplication.NewComponent<IApprovalLevelSetupCollection>(this.CurrentUser);
                if (alsComponents != null)
                {
                    // Looks up the user's highest approval level. Without one, no amount is looked
                    // up and no band is built.
                    result += alsComponents.GetUserHighAccessApprovalSetupKey(ref highAccessApprovalSetupKey);

                    if (result.IsSuccess && highAccessApprovalSetupKey != NullDefault.IntDefault)
                    {
                        // The next-below level is fetched only for LoadOwn; for LoadAll its key
                        // stays at NullDefault.IntDefault.
                        if (isLoadOwn)
                        {
                            // Clears the collection before it is reused for the second lookup.
                            result += alsComponents.Clear();
                            if (result.IsSuccess)
                            {
                                result += alsComponents.GetUserNextBelowApprovalLevelSetupKey(ref nextBelowApprovalSetupKey);
                            }
                        }
                    }
                }
                else
                {
                    result += new Result(
                        this,
                        ResultCodesApplet.NULLComponent,
                        ResultSeverity.Fatal,
                        "ApprovalLevalSetupCollection component is null in ConstructDBOperativeWhereForReviewAdjustment().");
                    // Returns at once when the approval level collection cannot be created,
                    // leaving the criteria empty.
                    return result;
                }

                ILineItemSetupCollection liComponents = ServerApplication.NewComponent<ILineItemSetupCollection>(this.CurrentUser);
                if (liComponents != null)
                {
                    // Loads the line item setups of the adjustment type; the loop below builds one
                    // band per setup.
                    result += liComponents.LoadAdjustmentTypeLineItemSetup();
                }
                else
                {
                    result += new Result(
                        this,
                        ResultCodesApplet.NULLComponent,
                        ResultSeverity.Fatal,
                        "LineItemSetupCollection component is null in ConstructDBOperativeWhereForReviewAdjustment().");
                }

                // Parses the load type from state again to set evalNextBelowAmount, in step with
                // the isLoadOwn argument.
                PendingAdjustmentsReviewType loadType = (PendingAdjustmentsReviewType)Enum.Parse(typeof(PendingAdjustmentsReviewType), Converter.CastToString(this.GetStateValue(m_svLoadType)));
                if (loadType == PendingAdjustmentsReviewType.LoadOwn)
                {
                    evalNextBelowAmount = true;
                }

                if (result.IsSuccess)
                {
                    foreach (ILineItemSetup liComponent in liComponents)
                    {
                        lineItemSetupKey = liComponent.LineItemSetupKey;
                        // Resets both amounts for each line item so one item's amounts never carry
                        // into the next.
                        highAccessAmount = NullDefault.DecimalDefault;
                        nextBelowAmount = NullDefault.DecimalDefault;

                        if (result.IsSuccess && highAccessApprovalSetupKey != NullDefault.IntDefault)
                        {
                            // Upper limit of the band: the user's high-level approval amount for
                            // this line item.
                            result += apComponents.GetApprovalAmount(lineItemSetupKey, highAccessApprovalSetupKey, ref highAccessAmount);
                        }

                        if (result.IsSuccess && nextBelowApprovalSetupKey != NullDefault.IntDefault)
                        {
                            // The lower bound is looked up only for the LoadOwn type; otherwise
                            // nextBelowAmount stays at its default for the band.
                            if (evalNextBelowAmount)
                            {
                                // Lower limit of the band, the next-below level's amount, looked
                                // up only when the next-below key was found and the load type is
                                // LoadOwn.
                                result += apComponents.GetApprovalAmount(lineItemSetupKey, nextBelowApprovalSetupKey, ref nextBelowAmount);
                            }
                        }

                        // Line items with no high-level approval amount add no criteria, so their
                        // adjustments fall outside the list.
                        if (result.IsSuccess && highAccessAmount != NullDefault.DecimalDefault)
                        {
                            DBOperativeCollection whereClause = new DBOperativeCollection();
                            DBOperativeCollection whereClause2 = new DBOperativeCollection();
                            DBOperativeCollection whereClause3 = new DBOperativeCollection();

                            //Where Criteria
                            whereClause2.Add(new IDOperativeByCommonID(sModIDBilling, "AdjustmentApproval.Adjustment.Amount", ComparisonOperator.IsGTEqualToValue, nextBelowAmount));
                            // Positive band, inclusive at both ends. For example next-below 500
                            // and high 2000 admit amounts from 500 to 2000.
                            whereClause2.Add(new IDOperativeByCommonID(sModIDBilling, "AdjustmentApproval.Adjustment.Amount", ComparisonOperator.IsLTEqualToValue, highAccessAmount));
                            whereClause3.Add(new IDOpNestCollection(whereClause2, Concatinator.AND, Concatinator.AND));
                             //Where Criteria
                            whereClause.Add(new IDOperativeByCommonID(sModIDBilling, "AdjustmentApproval.Adjustment.Amount", ComparisonOperator.IsGTValue, -highAccessAmount));
                            // Negative mirror band, exclusive at both ends. With the same figures
                            // it admits amounts strictly between -2000 and -500, and it is joined
                            // to the positive band with OR.
                            whereClause.Add(new IDOperativeByCommonID(sModIDBilling, "AdjustmentApproval.Adjustment.Amount", ComparisonOperator.IsLTValue, -nextBelowAmount));
                            whereClause3.Add(new IDOpNestCollection(whereClause, Concatinator.AND, Concatinator.OR));


                            //Where Criteria
                            whereForReviewAdjustments.Add(new IDOpNestCollection(whereClause3,Concatinator.AND,Concatinator.OR));
                            // Ties the band to the current line item through the adjustment type
                            // setup's LineItemSetupKey, so each band applies only to that item's
                            // adjustments.
                            whereForReviewAdjustments.Add(new IDOperativeByCommonID(sModIDBilling, "AdjustmentApproval.Adjustment.AdjustmentTypeSetup.LineItemSetupKey", ComparisonOperator.IsEqualTo, lineItemSetupKey));
                        }
                    }

                    // If no line item produced a band, a key -1 criterion is added so the
                    // collection is never empty; an empty one would add no restriction when
                    // combined in LoadForReviewAdjustments.
                    if (whereForReviewAdjustments.Count == 0)
                    {
                        whereForReviewAdjustments.Add(new IDOperativeByCommonID(sModIDBilling, "AdjustmentApproval.Adjustment.AdjustmentKey", ComparisonOperator.IsEqualTo, -1));
                    }
                }
            }
            else
            {
                result += new Result(
                    this,
                    ResultCodesApplet.NULLComponent,
                    ResultSeverity.Fatal,
                    "AdjustmentApprovalCollection component is null in ConstructDBOperativeWhereForReviewAdjustment().");
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to build, per adjustment line item setup,
        /// the amount range criteria that the current login user's approval levels allow
        /// for deposit adjustments to review.
        /// </summary>
        /// <param name="whereForReviewDepositAdjustments">
        /// Out parameter, criteria restricting the deposit adjustments to review.
        /// </param>
        /// <returns>Result status of the operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Supress FxCop 3.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Supress FxCop 3.0")]
        private Result ConstructDBOperativeWhereForReviewDepositAdjustment(out DBOperativeCollection whereForReviewDepositAdjustments)
        {
            Result result = Result.Success;
            // Deposit counterpart of ConstructDBOperativeWhereForReviewAdjustment, built on
            // DepositAdjustmentApproval paths.
            whereForReviewDepositAdjustments = new DBOperativeCollection();

            //Fields
            bool evalNextBelowAmount = NullDefault.BoolDefault;
            int highAccessApprovalSetupKey = NullDefault.IntDefault;
            int nextBelowApprovalSetupKey = NullDefault.IntDefault;
            int lineItemSetupKey = NullDefault.IntDefault;
            decimal highAccessAmount = NullDefault.DecimalDefault;
            decimal nextBelowAmount = NullDefault.DecimalDefault;

            string sModIDBilling = "Billing";

            IDepositAdjustmentApprovalCollection apComponents = ServerApplication.NewComponent<IDepositAdjustmentApprovalCollection>(this.CurrentUser);
            if (apComponents != null)
            {
                // Retrieve the approval level setups of the current login user
                IApprovalLevelSetupCollection alsComponents = ServerApplication.NewComponent<IApprovalLevelSetupCollection>(this.CurrentUser);
                if (alsComponents != null)
                {
                    result += alsComponents.GetUserHighAccessApprovalSetupKey(ref highAccessApprovalSetupKey);

                    // Unlike the account version, the next-below key is always fetched here. The
                    // deposit lower bound is still used only when evalNextBelowAmount is set for LoadOwn.
                    if (result.IsSuccess && highAccessApprovalSetupKey != NullDefault.IntDefault)
                    {
                        result += alsComponents.Clear();
                        if (result.IsSuccess)
                        {
                            result += alsComponents.GetUserNextBelowApprovalLevelSetupKey(ref nextBelowApprovalSetupKey);
                        }
                    }
                }
                else
                {
                    result += new Result(
                        this,
                        ResultCodesApplet.NULLComponent,
                        ResultSeverity.Fatal,
                        "ApprovalLevalSetupCollection component is null in ConstructDBOperativeWhereForReviewDepositAdjustment().");
                    // Returns at once when the approval level collection cannot be created,
                    // leaving the deposit criteria empty.
                    return result;
                }

                ILineItemSetupCollection liComponents = ServerApplication.NewComponent<ILineItemSetupCollection>(this.CurrentUser);
                if (liComponents != null)
                {
                    // Uses the active adjustment line item setups, loaded through GetLineItemSetup
                    // rather than the loader used by the account builder.
                    result += liComponents.GetLineItemSetup(NullDefault.StringDefault, "ACTIVE", LineItemSetupTypeIndicator.AdjustmentSetup);
                }
                else
                {
                    result += new Result(
                        this,
                        ResultCodesApplet.NULLComponent,
                        ResultSeverity.Fatal,
                        "LineItemSetupCollection component is null in ConstructDBOperativeWhereForReviewDepositAdjustment().");
                }

                PendingAdjustmentsReviewType loadType = (PendingAdjustmentsReviewType)Enum.Parse(typeof(PendingAdjustmentsReviewType), Converter.CastToString(this.GetStateValue(m_svLoadType)));
                if (loadType == PendingAdjustmentsReviewType.LoadOwn)
                {
                    evalNextBelowAmount = true;
                }

                if (result.IsSuccess)
                {
                    foreach (ILineItemSetup liComponent in liComponents)
                    {
                        lineItemSetupKey = liComponent.LineItemSetupKey;
                        highAccessAmount = NullDefault.DecimalDefault;
                        // Resets both amounts for each line item before the lookups.
                        nextBelowAmount = NullDefault.DecimalDefault;

                        if (result.IsSuccess && highAccessApprovalSetupKey != NullDefault.IntDefault)
                        {
                            result += apComponents.GetApprovalAmount(lineItemSetupKey, highAccessApprovalSetupKey, ref highAccessAmount);
                        }

                        if (result.IsSuccess && nextBelowApprovalSetupKey != NullDefault.IntDefault)
                        {
                            if (evalNextBelowAmount)
                            {
                                // The deposit lower limit is looked up only for LoadOwn, even
                                // though the next-below key is always fetched above.
                                result += apComponents.GetApprovalAmount(lineItemSetupKey, nextBelowApprovalSetupKey, ref nextBelowAmount);
                            }
                        }

                        if (result.IsSuccess && highAccessAmount != NullDefault.DecimalDefault)
                        {
                            DBOperativeCollection whereClause = new DBOperativeCollection();
                            DBOperativeCollection whereClause2 = new DBOperativeCollection();
                            DBOperativeCollection whereClause3 = new DBOperativeCollection();

                            //Where Criteria
                            whereClause2.Add(new IDOperativeByCommonID(sModIDBilling, "DepositAdjustmentApproval.DepositAdjustment.Amount", ComparisonOperator.IsGTEqualToValue, nextBelowAmount));
                            // Positive band from next-below to high, inclusive at both ends.
                            whereClause2.Add(new IDOperativeByCommonID(sModIDBilling, "DepositAdjustmentApproval.DepositAdjustment.Amount", ComparisonOperator.IsLTEqualToValue, highAccessAmount));
                            //Where Criteria
                            whereClause3.Add(new IDOpNestCollection(whereClause2, Concatinator.AND, Concatinator.AND));
                            //Where Criteria
                            whereClause.Add(new IDOperativeByCommonID(sModIDBilling, "DepositAdjustmentApproval.DepositAdjustment.Amount", ComparisonOperator.IsGTValue, -highAccessAmount));
                            // Negative mirror band, exclusive at both ends, joined to the positive
                            // band with OR.
                            whereClause.Add(new IDOperativeByCommonID(sModIDBilling, "DepositAdjustmentApproval.DepositAdjustment.Amount", ComparisonOperator.IsLTValue, -nextBelowAmount));
                            whereClause3.Add(new IDOpNestCollection(whereClause, Concatinator.AND, Concatinator.OR));

                            //Where Criteria
                            whereForReviewDepositAdjustments.Add(new IDOpNestCollection(whereClause3, Concatinator.AND, Concatinator.OR));
                            // Restricts this band to deposit adjustments of the current line item
                            // setup.
                            whereForReviewDepositAdjustments.Add(new IDOperativeByCommonID(sModIDBilling, "DepositAdjustmentApproval.DepositAdjustment.AdjustmentTypeSetup.LineItemSetupKey", ComparisonOperator.IsEqualTo, lineItemSetupKey));
                        }
                    }

                    // Same non-empty fallback as the account builder, using DepositAdjustmentKey
                    // -1.
                    if (whereForReviewDepositAdjustments.Count == 0)
                    {
                        whereForReviewDepositAdjustments.Add(new IDOperativeByCommonID(sModIDBilling, "DepositAdjustmentApproval.DepositAdjustment.DepositAdjustmentKey", ComparisonOperator.IsEqualTo, -1));
                    }
                }
            }
            else
            {
                result += new Result(
                    this,
                    ResultCodesApplet.NULLComponent,
                    ResultSeverity.Fatal,
                    "DepositAdjustmentApprovalCollection component is null in ConstructDBOperativeWhereForReviewDepositAdjustment().");
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to display messages
        /// in ToDoList depending on the problem encountered.
        /// </summary>
        /// <param name="sMsgID">Message ID to display</param>
        /// <returns>Result status of the operation</returns>
        private Result DisplayMessage(string sMsgID)
        {
            // Looks up a localized message by ID and opens it in a message box. When the string
            // table is missing or the text is empty, nothing is shown and success is returned.
            Result result = Result.Success;

            string sDisplayMessage = null;
            if (ServerApplication.Strings != null)
            {
                result += ServerApplication.Strings.LoadLocalString(ref sDisplayMessage, this, sMsgID);
            }

            // Opens the message box only when the lookup succeeded and returned text.
            if (result.IsSuccess && sDisplayMessage != null && sDisplayMessage.Length > 0)
            {
                result += this.OpenMessageBox(sDisplayMessage);
            }

            return result;
        }

        /// <summary>
        /// This method contains functionalities to reload 
        /// the To Do list grid control.
        /// </summary>
        /// <param name="p_sGridID">Grid Id of the grid to reload</param>
        /// <returns>Result status of the operation.</returns>
        private Result ReloadToDoListGrid(string p_sGridID)
        {
            Result result = Result.Success;

            // Looks up the posted grid state by ID; with no grid the reload is skipped and success
            // is returned.
            object oGrid = this.GetControlValueContaining(p_sGridID);
            if (oGrid != null)
            {
                GridState gsToReview = (GridState)oGrid;
                if (gsToReview != null)
                {
                    DataTablePager forReviewAdjustments = null;

                    // Update grid data
                    result += this.LoadForReviewAdjustments(out forReviewAdjustments);

                    if (result.IsSuccess && forReviewAdjustments != null)
                    {
                        // Replaces the grid data and then clears the selection, so rows acted on
                        // earlier are no longer selected.
                        result += gsToReview.AddData(forReviewAdjustments);
                        result += gsToReview.ClearSelections();
                    }
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Enumerated list of result codes used by this applet.
        /// </summary>
        public struct ResultCodesApplet
        {
            /// <summary>
            /// Result code if the Component/Business Object instance is null.
            /// </summary>
            public static long NULLComponent = 0;

            /// <summary>
            /// Result code if the generic operation failed.
            /// </summary>
            public static long FAILEDOperation = 1;
        }

        #endregion
    }
}
