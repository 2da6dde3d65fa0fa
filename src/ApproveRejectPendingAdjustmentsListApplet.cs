/*
 * Lists pending account and deposit adjustment approvals in a to-do grid and lets the user cancel
 * them or set their priority. LoadPendingAdjustments reads the user's saved filter preferences
 * into three fields, builds separate where-clauses for account and deposit approvals from them,
 * and fetches one pager through the Adjustment component registered in SetDefaultValues. Each page
 * of rows is rewritten so that every row carries a composite key made of a source prefix and an
 * approval key, which the cancel, priority and zoom handlers split apart to choose the account or
 * deposit path. The priority flow spans two calls: the selected keys and grid id are saved in
 * state before the priority applet opens, and its close callback reads them back. After a change
 * the grid is reloaded and its selection cleared.
 */
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Data.Provider.Dialect;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI.WebControls;

namespace Welririx.Billing
{
    /// <summary>
    /// To-do list applet over pending adjustment approvals; the grid, menu and zoom entry points
    /// below are the IToDoList members, and the private helpers share the three filter fields
    /// declared further down.
    /// </summary>
    public class ApproveRejectPendingAdjustmentsListApplet : VisualApplet, IToDoList
    {
        /// <summary>
        /// Result codes this applet attaches to the error results it builds itself; NULLComponent
        /// is reported when a needed business component cannot be obtained.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static Int64 NULLComponent = 0;
            public static Int64 FAILEDOperation = 1;
        }

        // Monikers
        private const string m_AdjustmentApprovalsMoniker = "Welririx.Billing.AdjustmentApprovalCollection";
        /// <summary>
        /// Moniker passed to NewComponent in CancelAccountAdjustment to create an account
        /// adjustment approval.
        /// </summary>
        private const string m_AdjustmentApprovalMoniker = "Welririx.Billing.AdjustmentApproval";
        private const string m_DepositAdjustmentApprovalsMoniker = "Welririx.Billing.DepositAdjustmentApprovalCollection";
        /// <summary>
        /// Moniker passed to NewComponent in CancelDepositAdjustment to create a deposit adjustment
        /// approval.
        /// </summary>
        private const string m_DepositAdjustmentApprovalMoniker = "Welririx.Billing.DepositAdjustmentApproval";
        /// <summary>
        /// Child applet opened by OnClickSetPriority; on close it calls OnSetPriorityPopupClose
        /// with the chosen priority as the first parameter.
        /// </summary>
        private const string m_AdjustmentPriorityApplet = "Welririx.Billing.AdjustmentPriorityApplet";

        // State Storage key
        private const string m_GridKeys = "grdPendingAdjustmentKeys";
        /// <summary>
        /// State key holding the id of the grid that started the priority flow, so the close
        /// callback knows which grid to reload.
        /// </summary>
        private const string m_GridName = "grdPendingAdjustment";
        /// <summary>
        /// Moniker and list id for the Adjustment component; SetDefaultValues registers it under
        /// the id and LoadPendingAdjustments looks it up by the same id.
        /// </summary>
        private const string AdjustmentMoniker = "Welririx.Billing.Adjustment";
        private const string Adjustment = "Adjustment";
        /// <summary>
        /// License name checked before the BillingCycle column is added to the grid.
        /// </summary>
        private const string UTILITY_BILLING_LICENSE = "Utility Billing";

        /// <summary>
        /// Filter values copied from the user's preferences by LoadPendingAdjustments and read by
        /// both where-clause builders, so they must be set before either builder runs; null or
        /// empty means no filter on that field.
        /// </summary>
        private string billingCycle;
        private string adjustmentType;
        private string priority;

        /// <summary>
        /// Registers the Adjustment component after the base defaults, and only when the base step
        /// succeeded; LoadPendingAdjustments reports a NULLComponent error when this entry cannot
        /// be found as an IAdjustment.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;

            result += base.SetDefaultValues();

            if (result.IsSuccess)
            {
                CompList.Add(AdjustmentMoniker, Adjustment);
            }

            return result;
        }

        /// <summary>
        /// Clears the two state keys of the priority flow along with the base state, so a later
        /// session does not reuse stale selections or a stale grid id.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue(m_GridKeys);
            ClearStateValue(m_GridName);
        }

        /// <summary>
        /// Does no work and always returns success.
        /// </summary>
        public override Result InitView()
        {
            Result result = Result.Success;
            return result;
        }

        /// <summary>
        /// Do the initial load of the applet
        /// </summary>
        /// <returns>Result.Success</returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            // Load our base
            result += base.InitialLoad();

            return result;
        }

        /// <summary>
        /// Cancel Pending Adjustment from grid
        /// </summary>
        /// <param name="p_sGridId"></param>
        /// <returns></returns>
        public Result OnClickCancelPendingAdjustment(string p_sGridId)
        {
            // Does nothing unless the grid state is found; with no rows selected it shows a
            // message instead of cancelling.
            Result result = Result.Success;

            object gridState = GetControlValueContaining(p_sGridId);

            if (gridState != null)
            {
                GridState gsState = (GridState)gridState;

                if (gsState.SelectedRows.Count > 0)
                {
                    result += this.CancelAdjustments(gsState);
                }
                else
                {
                    result += this.DisplayMessage("INVALIDSelectionforCANCEL");
                }

                // The reload runs only when every cancel succeeded, or when the message was shown
                // without error, and it clears the grid's selection.
                if (result.IsSuccess)
                {
                    result += this.ReloadToDoListGrid(p_sGridId);
                }
            }

            return result;
        }

        /// <summary>
        /// Send the grid key to AdjustmentPriorityApplet.
        /// </summary>
        /// <param name="p_sGridId"></param>
        /// <returns></returns>
        public Result OnClickSetPriority(string p_sGridId)
        {
            // Collects the selected approvals as number and prefix pairs and hands them to the
            // priority applet; nothing happens when the grid state cannot be found.
            Result result = Result.Success;

            object gridState = GetControlValueContaining(p_sGridId);

            if (gridState != null)
            {
                GridState gsState = (GridState)gridState;
                IList<KeyValuePair<int, string>> selectedAdjustmentApprovalKeys = new List<KeyValuePair<int, string>>();
                object colKey;
                string [] arrKeysInfo;

                foreach (GridState.GridRow row in gsState.SelectedRows)
                {
                    // The cell holds the composite key built in PreparePagedDataForGrid, for
                    // example "D_42", which splits into the prefix "D" and the number 42.
                    colKey = row.Cells["PendingAdjustmentApprovalKey"].Value;
                    arrKeysInfo = Converter.CastToString(colKey).Split('_');
                    // Each pair is the numeric approval key and its prefix; an account approval
                    // and a deposit approval may share the same number. A key without an
                    // underscore makes index 1 throw.
                    selectedAdjustmentApprovalKeys.Add(new KeyValuePair<int, string>(Converter.ConvertToInt32(arrKeysInfo[1]), arrKeysInfo[0]));
                }

                // The list is empty only when no rows are selected, because every selected row
                // either adds a pair or throws.
                if (selectedAdjustmentApprovalKeys.Count > 0)
                {
                    // Both values are saved before the child applet opens because
                    // OnSetPriorityPopupClose runs later and reads them back from state rather
                    // than from the grid.
                    this.SaveStateValue(m_GridKeys, selectedAdjustmentApprovalKeys);
                    this.SaveStateValue(m_GridName, p_sGridId);
                    result += this.CallChildApplet(m_AdjustmentPriorityApplet, new EventDelegate(this.OnSetPriorityPopupClose));
                }
                else
                {
                    result += this.DisplayMessage("INVALIDSelectionforPriority");
                }
            }

            return result;
        }

        /// <summary>
        /// Get the selected priority from AdjustmentPriorityApplet and set it to selected adjustments.
        /// </summary>
        /// <param name="p_parameters">Selected priority.</param>
        /// <returns></returns>
        public Result OnSetPriorityPopupClose(params object[] p_parameters)
        {
            // Applies the priority code picked in the child applet to every approval saved by
            // OnClickSetPriority, then reloads the grid; with no parameters nothing is updated but
            // the reload still runs.
            Result result = Result.Success;

            if (p_parameters.Length > 0)
            {
                string selectedPriority = Converter.CastToString(p_parameters[0]);
                // The list saved under m_GridKeys by OnClickSetPriority; each pair holds the
                // numeric approval key and its source prefix.
                IList<KeyValuePair<int, string>> adjustmentApprovalKeys = GetStateValue(m_GridKeys) as IList<KeyValuePair<int, string>>;
                IAdjustmentApproval accAdjustmentApproval;
                IDepositAdjustmentApproval depAdjustmentApproval;
                foreach (KeyValuePair<int, string> pair in adjustmentApprovalKeys)
                {
                    // A "D" prefix marks a deposit approval, whose deposit adjustment gets the
                    // priority; any other prefix is treated as an account approval.
                    if (pair.Value.Equals(Converter.CastToString('D')))
                    {
                        depAdjustmentApproval = ServerApplication.NewComponent<IDepositAdjustmentApproval>();
                        depAdjustmentApproval.DepositAdjustmentApprovalKey = pair.Key;
                        Result loadResult = depAdjustmentApproval.LoadByKey();
                        result += loadResult;
                        // Rows whose approval no longer loads are skipped; the later rows are
                        // still updated.
                        if (loadResult.IsSuccess && !loadResult.IsNoDataFound)
                        {
                            depAdjustmentApproval.DepositAdjustment.Priority.Code = selectedPriority;
                            result += depAdjustmentApproval.DepositAdjustment.Update();
                        }
                    }
                    else
                    {
                        // Account path: loads the approval by key and updates its adjustment's
                        // priority code, with the same skip rule as the deposit path.
                        accAdjustmentApproval = ServerApplication.NewComponent<IAdjustmentApproval>();
                        accAdjustmentApproval.AdjustmentApprovalKey = pair.Key;
                        Result loadResult = accAdjustmentApproval.LoadByKey();
                        result += loadResult;

                        if (loadResult.IsSuccess && !loadResult.IsNoDataFound)
                        {
                            accAdjustmentApproval.Adjustment.Priority.Code = selectedPriority;
                            result += accAdjustmentApproval.Adjustment.Update();
                        }
                    }
                }
            }

            // Refreshing data again in the grid..
            string gridName = GetStateValue(m_GridName) as string;
            // The grid id saved by OnClickSetPriority; when it is missing or blank the grid is
            // left as it is.
            if (!string.IsNullOrWhiteSpace(gridName))
            {
                result += ReloadToDoListGrid(gridName);
            }

            return result;
        }

        /// <summary>
        /// Initialize the grid data
        /// </summary>
        /// <param name="p_grid"></param>
        /// <param name="p_user"></param>
        /// <param name="p_parameters"></param>
        /// <returns></returns>
        public Result InitializeToDoListGrid(Grid p_grid, IAccessUser p_user, StringDictionary p_parameters)
        {
            // Rebuilds the grid's columns from scratch, then loads the pending adjustments and
            // binds them, so a repeated call does not duplicate columns.
            Result result = Result.Success;

            Grid grdReview = p_grid;

            // General ID - GRDPENDINGADJUSTMENT
            grdReview.ID = "grdPendingAdjustments";
            grdReview.Columns.Clear();
            // Several rows can be selected at once, which the cancel and set-priority commands
            // rely on.
            grdReview.MultiSelect = true;

            string keyColumnHeader = this.LoadLocalString("PendingAdjustmentApprovalKey");
            // The hidden key column holds the composite prefix and approval key that the handlers
            // split on the underscore; it is filled in by PreparePagedDataForGrid rather than by
            // the query.
            GridColumn column = new GridColumn("PendingAdjustmentApprovalKey", keyColumnHeader );
            column.DataType = DataType.Integer;
            column.HideAlways = true;
            column.ToolTip = keyColumnHeader;
            grdReview.Columns.Add(column);

            // Grid selection is keyed on this composite value, so ZoomToDoListGrid compares
            // SelectedKey against this column.
            grdReview.KeyColumn = "PendingAdjustmentApprovalKey";

            string accountKeyColumnHeader = this.LoadLocalString("AccountKey");
            column = new GridColumn("AccountKey", accountKeyColumnHeader);
            column.DataType = DataType.Data;
            column.HideAlways = true;
            column.SortProviderAs = "Adjustment.Account.AccountKey";
            column.ToolTip = accountKeyColumnHeader;
            grdReview.Columns.Add(column);

            // Zooming on the account number opens the account viewer using the hidden AccountKey
            // column of the same row.
            column = new GridColumn("AccountNumber", this.LoadLocalString("AccountNumber"));
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(125);
            column.ToolTip = this.LoadLocalString("AccountNumberTooltip");
            column.ZoomAccessID = 36321;
            column.ZoomColumn = "AccountKey";
            column.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
            column.SortProviderAs = "Adjustment.Account.Number";
            grdReview.Columns.Add(column);

            string lineItemColumnHeader = this.LoadLocalString("LineItem");
            column = new GridColumn("LineItem", lineItemColumnHeader);
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(75);
            column.ToolTip = lineItemColumnHeader;
            column.ZoomColumn = "LineItemKey";
            column.Zoom = "Welririx.Billing.ManageLineItemInfoviewerApplet";
            column.SortProviderAs = "Adjustment.LineItem.LineItemSetup.Code";
            grdReview.Columns.Add(column);

            column = new GridColumn("LineItemKey", this.LoadLocalString("LineItemKey"));
            column.DataType = DataType.Key;
            column.HideAlways = true;
            grdReview.Columns.Add(column);

            // Bill numbers zoom to the bill viewer with the Bill column itself as the key.
            column = new GridColumn("Bill", this.LoadLocalString("BillNum"));
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(75);
            column.ToolTip = this.LoadLocalString("BillNumTooltip");
            column.ZoomColumn = "Bill";
            column.Zoom = "Welririx.Billing.BillInfoViewerApplet";
            column.SortProviderAs = "Adjustment.LineItem.Bill.BillNumber";
            grdReview.Columns.Add(column);

            column = new GridColumn("BillKey", this.LoadLocalString("BillKey"));
            column.DataType = DataType.Data;
            column.HideAlways = true;
            grdReview.Columns.Add(column);

            string billTypeHeader = this.LoadLocalString("BillType");
            column = new GridColumn("BillType", billTypeHeader);
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(75);
            column.ToolTip = billTypeHeader;
            // BillType is sorted on the server through a custom free-form expression set up in
            // ApplySortFunction below, not through an object path.
            column.SortProviderAs = "BillType";
            column.SortMethod = GridColumnSortMethod.Server;
            grdReview.Columns.Add(column);

            string adjustmentKeyHeader = this.LoadLocalString("AdjustmentKey");
            column = new GridColumn("AdjustmentKey", adjustmentKeyHeader);
            column.DataType = DataType.Key;
            column.HideAlways = true;
            column.ToolTip = adjustmentKeyHeader;
            grdReview.Columns.Add(column);

            string depositAdjustmentKeyHeader = this.LoadLocalString("DepositAdjustmentKey");			
            // Holds the deposit adjustment key that PreparePagedDataForGrid copies out of
            // AdjustmentKey for deposit rows; ZoomToDoListGrid reads it to open the deposit
            // viewer.
            column = new GridColumn("DepositAdjustmentKey_PALA", depositAdjustmentKeyHeader);
            column.DataType = DataType.Key;
            column.HideAlways = true;
            column.ToolTip = adjustmentKeyHeader;
            grdReview.Columns.Add(column);

            column = new GridColumn("Amount", this.LoadLocalString("Amount"));
            column.DataType = DataType.Money;
            column.Format = EditBox.TextFormats.Currency;
            column.DecimalPlaces = 2;
            column.Width = Unit.Pixel(75);
            column.ToolTip = this.LoadLocalString("AmountTooltip");
            column.ZoomAccessID = 34400;
            // Zooming on the amount opens the adjustment viewer keyed by the hidden AdjustmentKey
            // column, through the named zoom rule.
            column.ZoomColumn = "AdjustmentKey";
            column.Zoom = "Welririx.Billing.AdjustmentInfoviewerApplet";
            column.ZoomRule = "OnToDoListOpenInfoviewers";
            column.SortProviderAs = "Adjustment.Amount";
            grdReview.Columns.Add(column);

            column = new GridColumn("ApprovalAmount", this.LoadLocalString("ApprovalAmount"));
            column.DataType = DataType.Money;
            column.Format = EditBox.TextFormats.Currency;
            column.DecimalPlaces = 2;
            column.HideAlways = true;
            column.Width = Unit.Pixel(75);
            column.ToolTip = this.LoadLocalString("ApprovalAmountTooltip");
            column.SortProviderAs = "Adjustment.ApprovalAmount";
            grdReview.Columns.Add(column);

            string priorityHeader = this.LoadLocalString("Priority");			
            column = new GridColumn("Priority", priorityHeader);
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(110);
            column.ToolTip = priorityHeader;
            column.SortProviderAs = "Adjustment.Priority";
            grdReview.Columns.Add(column);

            string adjustmentsCountHeader = this.LoadLocalString("AdjustmentsCount");
            // Hidden count of adjustments per row; PreparePagedDataForGrid reads it to relabel
            // account rows with more than one adjustment as packages.
            column = new GridColumn("AdjustmentsCount", adjustmentsCountHeader);
            column.DataType = DataType.Key;
            column.Format = EditBox.TextFormats.Integer;
            column.Width = Unit.Pixel(110);
            column.ToolTip = adjustmentsCountHeader;
            column.HideAlways = true;
            column.SortMethod = GridColumnSortMethod.Client;
            grdReview.Columns.Add(column);

            string sourceTypeHeader = this.LoadLocalString("SourceType");
            // Sorted on the client because PreparePagedDataForGrid rewrites the value after
            // loading, so it no longer matches the stored data.
            column = new GridColumn("SourceType", sourceTypeHeader);
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(110);
            column.ToolTip = this.LoadLocalString("SourceTypeTooltip");
            column.SortMethod = GridColumnSortMethod.Client;
            grdReview.Columns.Add(column);

            //If the site participates in Utility Billing
            if (CurrentUser.HasPurchasedServerLicense(UTILITY_BILLING_LICENSE))
            {
                column = new GridColumn("BillingCycle", "Billing Cycle");
                column.DataType = DataType.Integer;
                column.Width = Unit.Pixel(110);
                column.ToolTip = "Billing Cycle";
                column.HideAlways = true;
                column.SortProviderAs = "AdjustmentApproval.Adjustment.Account.BillingCycle";
                grdReview.Columns.Add(column);
            }

            // Hidden source marker, "A" for account rows and anything else for deposit rows, from
            // which the composite key prefix is built.
            column = new GridColumn("TRANTABLE", "TRANTABLE");
            column.HideAlways = true;
            grdReview.Columns.Add(column);

            column = new GridColumn("AdjustmentType", this.LoadLocalString("AdjustmentType"));
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(75);
            column.ToolTip = this.LoadLocalString("AdjustmentTypeTooltip");
            column.SortProviderAs = "Adjustment.AdjustmentTypeSetup.Code";
            grdReview.Columns.Add(column);

            column = new GridColumn("Reason", this.LoadLocalString("Reason"));
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(75);
            column.ToolTip = this.LoadLocalString("ReasonTooltip");
            column.SortProviderAs = "Adjustment.Reason.Code";
            grdReview.Columns.Add(column);

            column = new GridColumn("SubmissionDateTime", this.LoadLocalString("SubmissionDateTime"));
            column.DataType = DataType.DateTime;
            column.Format = EditBox.TextFormats.Date;
            column.Width = Unit.Pixel(75);
            column.ToolTip = this.LoadLocalString("SubmissionDateTimeTooltip");
            column.SortProviderAs = "SubmissionDateTime";
            grdReview.Columns.Add(column);
            // Default order is newest submission first.
            grdReview.SortColumn = "SubmissionDateTime";
            grdReview.SortAscending = false;

            string submissionCommentsHeader = this.LoadLocalString("SubmissionComments");
            column = new GridColumn("SubmissionComments", submissionCommentsHeader);
            column.DataType = DataType.Integer;
            column.Width = Unit.Pixel(75);
            // Comments are rendered with the HTML editor and sorted on the client.
            column.UseHTMLEditor = true;
            column.ToolTip = submissionCommentsHeader;
            column.SortMethod = GridColumnSortMethod.Client;
            grdReview.Columns.Add(column);

            DataTablePager pagedAdjustments = null;
            result += LoadPendingAdjustments(out pagedAdjustments);

            // Load the Pending Account Adjustments, and set them up in the Applet
            if (result.IsSuccess && pagedAdjustments != null)
            {
                // Replaces only the BillType sort field with a free-form expression and keeps
                // every other field's normal operative. The expression gets a leading comma when
                // there is more than one sort field and BillType is not first: fields
                // SubmissionDateTime then BillType give ",BillType", while BillType alone or
                // BillType first give "BillType". Its direction follows the sort field and it is
                // case-insensitive.
                pagedAdjustments.ApplySortFunction =
                fields =>
                pagedAdjustments.ApplySort(fields,
                sortField =>
                sortField.Field == "BillType" ?
                new IDOpFreeForm((fields.Length > 1 && fields[0].Field !="BillType" ? "," : string.Empty) + "BillType")
                {
                    OrderBy = sortField.Direction,
                    IsCaseInsensitive = true
                }
                :
                sortField.ConvertToOperative());
                // Data is bound only when loading succeeded and returned a pager; otherwise the
                // grid keeps the columns with no rows.
                result += grdReview.AddData(pagedAdjustments);
            }

            return result;
        }

        /// <summary>
        /// Open infoviewers for the selected row.
        /// </summary>
        /// <param name="p_sGridId"></param>
        /// <returns></returns>
        public Result ZoomToDoListGrid(string p_sGridId)
        {
            // Opens the viewer for the adjustment behind the grid's selected key, choosing the
            // deposit or account viewer from the key's prefix; nothing happens without a grid
            // state, a selection or a selected key.
            Result result = Result.Success;

            object gridState = GetControlValueContaining(p_sGridId);

            if (gridState != null)
            {
                GridState gsState = gridState as GridState;

                if (gsState != null && gsState.SelectedRows.Count > 0)
                {
                    object key = gsState.SelectedKey;
                    if (key != null)
                    {
                        string strSelectedKey = Converter.CastToString(key);

                        // Searches the selected rows for the one whose composite key equals
                        // SelectedKey, because the viewer keys are in that row's hidden cells.
                        foreach (GridState.GridRow row in gsState.SelectedRows)
                        {
                            if (Converter.CastToString(row.Cells["PendingAdjustmentApprovalKey"].Value).Equals(strSelectedKey))
                            {
                                string[] arrKeysInfo = Converter.CastToString(key).Split('_');
                                // Keys without an underscore open nothing, but the loop still
                                // stops at the first matching row.
                                if (arrKeysInfo.Length > 1)
                                {
                                    if (arrKeysInfo[0].Equals(Converter.CastToString('D')))
                                    {
                                        // Deposit rows keep their deposit adjustment key in this
                                        // column, since AdjustmentKey was overwritten when the
                                        // page was prepared.
                                        object depositAdjKey = row.Cells["DepositAdjustmentKey_PALA"].Value;

                                        if (depositAdjKey != null)
                                        {
											// Records the zoom column on the grid state before the
											// deposit viewer opens; the account path leaves
											// LastZoomColumn unchanged.
											gsState.LastZoomColumn = "DepositAdjustmentKey_PALA";
                                            int selectedKey = Converter.CastToInt(depositAdjKey);
                                            this.CallChildApplet("Welririx.Billing.DepositAdjustmentInfoviewerApplet", null, selectedKey);
                                        }
                                    }
                                    else
                                    {
                                        // Account rows still hold their own key in AdjustmentKey.
                                        object accountAdjKey = row.Cells["AdjustmentKey"].Value;

                                        if (accountAdjKey != null)
                                        {
                                            int selectedKey = Converter.CastToInt(accountAdjKey);
                                            this.CallChildApplet("Welririx.Billing.AdjustmentInfoviewerApplet", null, selectedKey);
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches one pager of pending account and deposit approvals filtered by the user's
        /// preferences. The out value stays null when the component is missing or the fetch returns
        /// none, and callers bind data only when it is non-null and the result succeeded.
        /// </summary>
        private Result LoadPendingAdjustments(out DataTablePager pendingAdjustments)
        {
            Result result = Result.Success;
            pendingAdjustments = null;

            IAdjustment businessObj = CompList.GetByID(Adjustment) as IAdjustment;
            if (businessObj != null)
            {
                // These preference reads must precede the two where-clause builders, which take
                // the filters from these fields instead of parameters.
                billingCycle = CurrentUser.Preferences.Get(MyDorverenAdjustmentsSubmittedFilterApplet.BillingCycle) as string;
                adjustmentType = CurrentUser.Preferences.Get(MyDorverenAdjustmentsSubmittedFilterApplet.AdjustmentType) as string;
                priority = CurrentUser.Preferences.Get(MyDorverenAdjustmentsSubmittedFilterApplet.Priority) as string;

                DBOperativeCollection wherePendingAdjustments;
                DBOperativeCollection wherePendingDepositAdjustments;

                result += ConstructDBOperativeWhereForReviewAdjustment(out wherePendingAdjustments);
                result += ConstructDBOperativeWhereForReviewDepositAdjustment(out wherePendingDepositAdjustments);

                // Both where-clauses go into a single call, so the pager returned holds account
                // and deposit rows together, told apart by the TRANTABLE column.
                result += businessObj.GetSubmittedPendingAdjustments(ref pendingAdjustments, wherePendingAdjustments, wherePendingDepositAdjustments);

                if (result.IsSuccess && pendingAdjustments != null)
                {
                    // The after-page handler is attached while auto paging is off and turned back
                    // on afterwards, and the first page is translated at once so it also has the
                    // derived columns.
                    pendingAdjustments.DisableAutoPage();
                    pendingAdjustments.AfterPage += new EventHandler<PagerEventArgs>(this.GridAfterPageEvent);
                    pendingAdjustments.EnableAutoPage();
                    this.translateDataTablePagerColumns(pendingAdjustments);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Adjustment component is null in LoadPendingAdjustments().");
            }

            return result;
        }

        /// <summary>
        /// Runs after each page load so every new page gets the same derived columns and row
        /// rewrites as the first one.
        /// </summary>
        private void GridAfterPageEvent(object sender, PagerEventArgs e)
        {
            DataTablePager pager = e.Pager as DataTablePager;
            this.translateDataTablePagerColumns(pager);
        }

        /// <summary>
        /// Adds the derived columns when they are missing and rewrites every row of the current
        /// page, then accepts the changes so the rewrites are not left pending as edits.
        /// </summary>
        private void translateDataTablePagerColumns(DataTablePager dataTablePager)
        {
            //added new column for PendingAdjustmentApprovalKey and Type since they do not exist yet in the DataTablePager. We have to display these columns.
            AddDerivedColumns(dataTablePager);

            for (int rowIndex = 0; rowIndex < dataTablePager.Rows.Count; rowIndex++)
            {
                DataRow dr = dataTablePager.Rows[rowIndex];
                
                PreparePagedDataForGrid(dr);
            }

            dataTablePager.AcceptChanges();
        }

        /// <summary>
        /// Builds the account where-clause from the filter fields; each empty filter adds nothing,
        /// so with no preferences the collection stays empty.
        /// </summary>
        private Result ConstructDBOperativeWhereForReviewAdjustment(out DBOperativeCollection whereForPendingAdjustments)
        {
            Result result = Result.Success;
            whereForPendingAdjustments = new DBOperativeCollection();
            //getting priority from the common query instance
            if (!string.IsNullOrEmpty(priority))
            {
                whereForPendingAdjustments.Add(new IDOperativeByCommonID("Billing", "Adjustment.Priority", ComparisonOperator.EqualTo, priority));
            }

            //getting billing cycle from the common query instance
            if (!string.IsNullOrEmpty(billingCycle))
            {
                whereForPendingAdjustments.Add(new IDOperativeByCommonID("Billing", "Adjustment.Account.BillingCycle", ComparisonOperator.EqualTo, billingCycle));
            }

            //getting adjustment type from the common query instance
            if (!string.IsNullOrEmpty(adjustmentType))
            {
                // Doubles each single quote so the type sits inside the quoted literal; for
                // example O'Neil becomes O''Neil.
                string safeAdjustmentType = adjustmentType.Replace("'", "''");
                // The free-form condition carries its own " AND " only when an earlier condition
                // is already in the collection, since it is not joined like the typed operatives.
                if (whereForPendingAdjustments.Count > 0)
                {
                    whereForPendingAdjustments.Add(new IDOpFreeForm(string.Format(" AND  {0}", Dialect.Current.RenderUpperExpression(" LINEITEMSETUP3.LINEITEM", string.Format("'{0}' ", safeAdjustmentType)))));
                }
                else
                {
                    whereForPendingAdjustments.Add(new IDOpFreeForm(Dialect.Current.RenderUpperExpression(" LINEITEMSETUP3.LINEITEM", string.Format("'{0}' ", safeAdjustmentType))));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the deposit where-clause from the same three filter fields as the account
        /// builder, but the adjustment type is matched through a typed operative on the deposit
        /// adjustment type code instead of free-form text.
        /// </summary>
        private Result ConstructDBOperativeWhereForReviewDepositAdjustment(out DBOperativeCollection whereForPendingDepositAdjustments)
        {
            Result result = Result.Success;
            whereForPendingDepositAdjustments = new DBOperativeCollection();
            //getting priority from the common query instance
            if (!string.IsNullOrEmpty(priority))
            {
                whereForPendingDepositAdjustments.Add(new IDOperativeByCommonID("Billing", "DepositAdjustment.Priority", ComparisonOperator.EqualTo, priority));
            }

            //getting billing cycle from the common query instance
            if (!string.IsNullOrEmpty(billingCycle))
            {
                whereForPendingDepositAdjustments.Add(new IDOperativeByCommonID("Billing", "DepositAdjustment.Account.BillingCycle", ComparisonOperator.EqualTo, billingCycle));
            }

            //getting adjustment type from the common query instance
            if (!string.IsNullOrEmpty(adjustmentType))
            {
                whereForPendingDepositAdjustments.Add(new IDOperativeByCommonID("Billing", "DepositAdjustment.AdjustmentTypeSetup.Code", ComparisonOperator.EqualTo, adjustmentType));
            }

            return result;
        }

        /// <summary>
        /// Each check on IndexOf makes the method safe to repeat on every page without adding a
        /// duplicate column.
        /// </summary>
        private static void AddDerivedColumns(DataTablePager dataTablePager)
        {
            if (dataTablePager.Columns.IndexOf("PendingAdjustmentApprovalKey") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("PendingAdjustmentApprovalKey", typeof(string)));
            }

            if (dataTablePager.Columns.IndexOf("DepositAdjustmentKey_PALA") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("DepositAdjustmentKey_PALA", typeof(long)));
            }

            if (dataTablePager.Columns.IndexOf("Type") < 0)
            {
                dataTablePager.Columns.Add(new DataColumn("Type", typeof(string)));
            }
        }

        /// <summary>
        /// Preparing the data table to pass it to the grid paging and sorting on the client side.
        /// </summary>
        /// <param name="dr">The Data Row.</param>
        private static void PreparePagedDataForGrid(DataRow dr)
        {
            // Rewrites one row for display: builds the composite key, blanks a Bill of "1",
            // relabels multi-adjustment account rows and moves deposit keys into their own column.
            string trantable = Convert.ToString(dr["TRANTABLE"]);
            // concatenating (AdjustmentApprovalKey or DepositAdjustmentApprovalKey) with (A for Acc-Adjus or D for Deposit-Adjus)
            dr["PendingAdjustmentApprovalKey"] = trantable + "_" + Convert.ToString(dr["AdjustmentApprovalKey"]);
            if (dr["Bill"].ToString().Equals("1"))
            {
                dr["Bill"] = string.Empty;
            }

            // Account rows with an AdjustmentsCount above 1 are shown as "Package"; a count of 0
            // or 1 leaves "Account".
            if (Converter.CastToString(dr["SourceType"]) == "Account" && Converter.ConvertToInt32(dr["AdjustmentsCount"]) > 1)
            {
                dr["SourceType"] = "Package";
            }

            // Only "A" counts as an account row here; any other TRANTABLE value takes the deposit
            // branch.
            if (trantable == "A") 
            {	
                // updating Type column in the DataRow to pass it to the Grid Paging sort..
                dr["Type"] = "Account"; 
            } 
            else 
            { 
                dr["Type"] = "Deposit";
                // Moves the deposit key out of AdjustmentKey into DepositAdjustmentKey_PALA before
                // AdjustmentKey is set to 1, so the copy must come first or the key would be lost.
                dr["DepositAdjustmentKey_PALA"] = dr["AdjustmentKey"]; 
                dr["AdjustmentKey"] = 1; 
            }
        }

        /// <summary>
        /// Has no checks and always returns success.
        /// </summary>
        public Result OnValidate()
        {
            Result result = Result.Success;
            return result;
        }

        /// <summary>
        /// LoadToDoActionMenu
        /// </summary>
        /// <param name="p_commands"></param>
        /// <returns></returns>
        public Result PopulateToDoListActionCommands(MenuCommandCollection p_commands)
        {
            // Each command's second argument is the name of the handler method in this applet that
            // the menu item runs.
            Result result = Result.Success;
            p_commands.Add(new MenuCommand("Cancel", "OnClickCancelPendingAdjustment"));
            p_commands.Add(new MenuCommand("Set Priority", "OnClickSetPriority"));
            return result;
        }

        /// <summary>
        /// Reload the pending adjustments into the grid state.
        /// </summary>
        /// <param name="p_gridId"></param>
        /// <param name="p_gsState"></param>
        /// <param name="p_user"></param>
        /// <param name="p_parameters"></param>
        /// <returns></returns>
        public Result UpdateToDoListGrid(string p_gridId, GridState p_gsState, IAccessUser p_user, StringDictionary p_parameters)
        {
            // Same steps as ReloadToDoListGrid, but works on a grid state passed in instead of
            // looking one up by id.
            Result result = Result.Success;

            DataTablePager pagedAdjustments = null;
            result += LoadPendingAdjustments(out pagedAdjustments);

            if (result.IsSuccess && pagedAdjustments != null)
            {
                result += p_gsState.AddData(pagedAdjustments);
                result += p_gsState.ClearSelections();
            }

            return result;
        }

        private Result SetPriority(GridState p_gsPendingList)
        {
            Result result = Result.Success;
            return result;
        }

        /// <summary>
        /// Cancels each selected row through the account or deposit path chosen by the prefix of
        /// its composite key; rows with a null key or no underscore are skipped without an error,
        /// and the results of all rows are summed.
        /// </summary>
        private Result CancelAdjustments(GridState p_gsPendingList)
        {
            Result result = Result.Success;

            // Simply cancel each selected row in 
            foreach (GridState.GridRow selectedRow in p_gsPendingList.SelectedRows)
            {
                object keyColumn = selectedRow.Cells["PendingAdjustmentApprovalKey"].Value;

                if (keyColumn != null)
                {
                    string[] arrKeysInfo = Converter.CastToString(keyColumn).Split('_');
                    if (arrKeysInfo.Length > 1)
                    {
                        if (arrKeysInfo[0].Equals(Converter.CastToString('D')))
                        {
                            result += CancelDepositAdjustment(Converter.CastToInt(arrKeysInfo[1]));
                        }
                        else
                        {
                            result += CancelAccountAdjustment(Converter.CastToInt(arrKeysInfo[1]));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the account approval by key and cancels it only when it loaded and was found; a
        /// key that no longer exists adds the no-data result without cancelling.
        /// </summary>
        private Result CancelAccountAdjustment(int p_iSelectedKey)
        {
            Result result = Result.Success;

            IAdjustmentApproval clsAdjustmentApproval = (IAdjustmentApproval)this.NewComponent(ApproveRejectPendingAdjustmentsListApplet.m_AdjustmentApprovalMoniker, this.CurrentUser);
            if (clsAdjustmentApproval != null)
            {
                clsAdjustmentApproval.AdjustmentApprovalKey = p_iSelectedKey;
                result += clsAdjustmentApproval.LoadByKey();

                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    result += clsAdjustmentApproval.CancelPendingAdjustment();
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "AdjustmentApproval component is null in CancelAccountAdjustment().");
            }
            return result;
        }

        /// <summary>
        /// Deposit counterpart of CancelAccountAdjustment, with the same load-then-cancel rule.
        /// </summary>
        private Result CancelDepositAdjustment(int p_iSelectedKey)
        {
            Result result = Result.Success;
            IDepositAdjustmentApproval clsDepositAdjustmentApproval = (IDepositAdjustmentApproval)this.NewComponent(ApproveRejectPendingAdjustmentsListApplet.m_DepositAdjustmentApprovalMoniker, this.CurrentUser);

            if (clsDepositAdjustmentApproval != null)
            {
                clsDepositAdjustmentApproval.DepositAdjustmentApprovalKey = p_iSelectedKey;
                result += clsDepositAdjustmentApproval.LoadByKey();
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    result += clsDepositAdjustmentApproval.CancelPendingDepositAdjustment();
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "DepositAdjustmentApproval component is null in CancelDepositAdjustment().");
            }
            return result;
        }

        /// <summary>
        /// Loads the localized text for the message id and opens a message box only when the text
        /// is non-empty; a missing string table or empty text shows nothing.
        /// </summary>
        private Result DisplayMessage(string sMsgID)
        {
            Result result = Result.Success;
            string sMsg = null;

            if (ServerApplication.Strings != null)
            {
                result += ServerApplication.Strings.LoadLocalString(ref sMsg, this, sMsgID);
            }

            if (result.IsSuccess && sMsg != null && sMsg.Length > 0)
            {
                result += OpenMessageBox(sMsg);
            }

            return result;
        }

        /// <summary>
        /// Looks up the grid state by id, reloads the pending adjustments into it and clears the
        /// selection so rows that were cancelled or updated are no longer selected.
        /// </summary>
        private Result ReloadToDoListGrid(string p_sGridID)
        {
            Result result = Result.Success;

            object gridState = GetControlValueContaining(p_sGridID);

            if (gridState != null)
            {
                GridState gsState = (GridState)gridState;

                if (gsState != null)
                {
                    DataTablePager pendingAdjustments = null;
                    result += LoadPendingAdjustments(out pendingAdjustments);

                    if (result.IsSuccess && pendingAdjustments != null)
                    {
                        result += gsState.AddData(pendingAdjustments);
                        result += gsState.ClearSelections();
                    }
                }

            }

            return result;
        }
    }
}
