/*
 * Drives a to-do list grid of adjustment approvals that have already been approved or rejected,
 * covering both account and deposit adjustments. InitializeToDoListGrid defines the columns and
 * loads data through LoadReviewedAdjustments. That method asks the registered adjustment component
 * for reviewed rows, filtered by the user's saved amount range, and fills derived _PARL columns on
 * the current page and, through the pager's AfterPage event, on every later page. Each row gets a
 * composite key made of its TRANTABLE value, an underscore and its approval key, and the Done,
 * Resubmit and zoom handlers split that key to choose the deposit or account path. The grid id is
 * kept in state under m_svGridID so the resubmit popup's close callback can reload the same grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Billing
{
	#region Reviewed List

	/// <summary>
	/// Implements IToDoList through the public grid, command, zoom and validate methods below, and
	/// adds Done and Resubmit actions for the reviewed adjustments.
	/// </summary>
	public class ApproveRejectPendingAdjustmentsReviewedListApplet  : VisualApplet, IToDoList
	{
		#region Constant Declarations

		private const string m_AdjustmentApprovalsMoniker = "Welririx.Billing.AdjustmentApprovalCollection";
		/// <summary>
		/// Moniker DoneAccountAdjustment passes to NewComponent to get the account approval
		/// component it loads by key and marks done.
		/// </summary>
		private const string m_AdjustmentApprovalMoniker = "Welririx.Billing.AdjustmentApproval";
		private const string m_AccountTransactionMoniker = "Welririx.Billing.AccountTransaction";

		private const string m_DepositAdjustmentApprovalsMoniker = "Welririx.Billing.DepositAdjustmentApprovalCollection";
		/// <summary>
		/// Moniker DoneDepositAdjustment passes to NewComponent to get the deposit approval
		/// component.
		/// </summary>
		private const string m_DepositAdjustmentApprovalMoniker = "Welririx.Billing.DepositAdjustmentApproval";
		private const string m_DepositTransactionMoniker = "Welririx.Billing.DepositTransaction";

		/// <summary>
		/// SetDefaultValues registers the component under this moniker with the Adjustment id, and
		/// LoadReviewedAdjustments looks it up by that id.
		/// </summary>
		private const string AdjustmentMoniker = "Welririx.Billing.Adjustment";
		private const string Adjustment = "Adjustment";

		/// <summary>
		/// Popup opened by OnClickResubmitReviewedAdjustment; its close is routed to
		/// OnResubmitPopupClose.
		/// </summary>
		private const string m_ResubmissionChildApplet = "Welririx.Billing.ApproveRejectPendingAdjustmentsResubmitApplet";

		/// <summary>
		/// Serves two purposes: it is the state key that stores a grid id, and it is also the ID
		/// that InitializeToDoListGrid gives the grid control itself.
		/// </summary>
		private const string m_svGridID = "grdReviewedAdjustmentList";
		#endregion

		#region Construction

		public ApproveRejectPendingAdjustmentsReviewedListApplet() { }

		#endregion

		#region VisualApplet

		/// <summary>
		/// Registers the adjustment component after the base defaults succeed; without this
		/// registration LoadReviewedAdjustments finds no component and returns a NULLComponent
		/// error.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();

			if (result.IsSuccess)
			{
				// The second argument is the id later passed to CompList.GetByID, so the two must
				// stay equal.
				base.CompList.Add(AdjustmentMoniker, Adjustment);
			}

			return result;
		}

		/// <summary>
		/// Drops the saved grid id together with the base state, so a later resubmit close cannot
		/// reload a grid left over from an earlier session of the applet.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(m_svGridID);
		}

		public override Result InitView()
		{
			Result result = Result.Success;
			return result;
		}

		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result += base.InitialLoad();

			return result;
		}

		/// <summary>
		/// Called On Click Done
		/// </summary>
		public Result OnClickDoneReviewedAdjustment(string p_sGridId)
		{
			Result result = Result.Success;

			// Fetches the posted grid state whose control key contains the given grid id. If
			// nothing matches, the method does nothing and returns Success.
			object objGridState = GetControlValueContaining(p_sGridId);

			if (objGridState != null)
			{
				// A direct cast, so a control value of another type throws here instead of being
				// skipped.
				GridState gsPendingList = (GridState)objGridState;

				// Check if at least one adjustment is selected
				if (gsPendingList.SelectedRows.Count > 0)
				{
					// Done adjustment
					result += DoneAdjustments(gsPendingList);
				}
				else
				{
					// Invalid selection, nothing selected
					result += DisplayMessage("INVALIDSelectionforDONE");
				}

				// Refresh the grid
				if (result.IsSuccess)
				{
					// Reloads only when every step succeeded, so a failed done leaves the grid and
					// its selection as they were for the user to see.
					result += ReloadToDoListGrid(p_sGridId);
				}
			}

			return result;
		}

		/// <summary>
		/// Called On Click Resubmit
		/// </summary>
		public Result OnClickResubmitReviewedAdjustment(string p_sGridId)
		{
			Result result = Result.Success;

			object selectedKey = null;

			object objGridState = GetControlValueContaining(p_sGridId);

			if (objGridState != null)
			{
				GridState gsPendingList = (GridState)objGridState;

				// Check if at least one adjustment is selected
				if (gsPendingList.SelectedRows.Count > 0)
				{
					// Resubmit the first selected adjustment
					selectedKey = gsPendingList.SelectedRows[0].Cells["ReviewedAdjustmentApprovalKey"].Value;
				}
				else
				{
					// Invalid selection, nothing selected
					result += DisplayMessage("INVALIDSelectionforRESUBMIT");
				}
			}

			if (result.IsSuccess && null != selectedKey)
			{
				// Passes the composite key and the grid id to the child applet.
				// OnResubmitPopupClose runs when it closes.
				result += CallChildApplet(m_ResubmissionChildApplet, new EventDelegate(OnResubmitPopupClose), new object[] { Converter.CastToString(selectedKey), p_sGridId });
				// Saved after the popup is opened so the close callback can find which grid to
				// reload.
				SaveStateValue(m_svGridID, p_sGridId);
			}

			return result;
		}

		/// <summary>
		/// Called When CallChildApplet Popup closes
		/// </summary>
		public Result OnResubmitPopupClose(params object[] p_parameters)
		{
			Result result = Result.Success;

			// Reload TodoList grid control
			object objGridId = GetStateValue(m_svGridID);
			var gridId = string.Empty;
			if (null != objGridId)
			{
				gridId = Converter.CastToString(objGridId);
				result += ReloadToDoListGrid(gridId);
			}

			// Reload GridState
			IDictionaryEnumerator enumValues = VContext.ControlValues.GetEnumerator();
			if (null != enumValues)
			{
				while (enumValues.MoveNext())
				{
					if (enumValues.Value is GridState)
					{
						GridState gs = enumValues.Value as GridState;
						string primaryColumn = gs.PrimaryColumn;
						// PrimaryColumn identifies grids of this applet because
						// InitializeToDoListGrid sets KeyColumn to this name.
						if (primaryColumn.Equals("ReviewedAdjustmentApprovalKey"))
						{
							DataTablePager reviewedAdjustments = null;
							result += LoadReviewedAdjustments(out reviewedAdjustments);

							if (result.IsSuccess && null != reviewedAdjustments)
							{
								result += gs.AddData(reviewedAdjustments);
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Initializes to do list grid
		/// </summary>
		public Result InitializeToDoListGrid(Grid p_grid, IAccessUser p_user, StringDictionary p_parameters)
		{
			Result result = Result.Success;

			Grid grdGrid = p_grid; // The grid control being passed to us.
			// The incoming ID is saved before the control is renamed, so the caller's original id
			// stays available under the state key.
			SaveStateValue(m_svGridID, grdGrid.ID);
			grdGrid.ID = m_svGridID;
			// Columns are cleared first so a repeated initialize does not append duplicates to
			// columns left from before.
			grdGrid.Columns.Clear(); // Start with no columns on grid.
			grdGrid.MultiSelect = true;

			// Hidden composite key column. It is the grid key, and the Done, Resubmit and zoom
			// handlers read it to tell deposit rows from account rows.
			string keyColumn = LoadLocalString("ReviewedAdjustmentApprovalKey");
			GridColumn col = new GridColumn("ReviewedAdjustmentApprovalKey", keyColumn);
			col.DataType = DataType.String;
			col.HideAlways = true;
			col.ToolTip = keyColumn;
			grdGrid.Columns.Add(col);

			// The grid needs to know which column is going to act as our key (used when the user selects to "Zoom" from the context menu).
			grdGrid.KeyColumn = "ReviewedAdjustmentApprovalKey";

			#region Main Columns

			///////////////////////////////////////////////////////////
			// Columns that are hidden so that zooms can get to data

			string sAccountKey = LoadLocalString("AccountKey");
			// Hidden account key that the AccountNumber column names as its ZoomColumn when
			// opening the account viewer.
			col = new GridColumn("AccountKey_PARL", sAccountKey);
			col.DataType = DataType.Integer;
			col.HideAlways = true;
			col.ToolTip = sAccountKey;
			col.SortProviderAs = "Adjustment.Account.AccountKey";
			grdGrid.Columns.Add(col);

			///////////////////
			// Visible Columns

			col = new GridColumn("AccountNumber_PARL", LoadLocalString("AccountNumber"));
			col.DataType = DataType.String;
			col.Width = new Unit(125, UnitType.Pixel);
			col.ToolTip = LoadLocalString("AccountNumberTooltip");
			col.ZoomAccessID = 36321;
			col.ZoomColumn = "AccountKey_PARL";
			col.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
			col.SortProviderAs = "Adjustment.Account.Number";
			grdGrid.Columns.Add(col);

			string sLineItemKey = LoadLocalString("LineItemKey");
			// Hidden line item key used as the zoom target of the LineItem column.
			col = new GridColumn("LineItemKey_PARL", sLineItemKey);
			col.DataType = DataType.Integer;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = sLineItemKey;
			col.HideAlways = true;
			grdGrid.Columns.Add(col);

			string sLineItem = LoadLocalString("LineItem");
			col = new GridColumn("LineItem_PARL", sLineItem);
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = sLineItem;
			col.ZoomColumn = "LineItemKey_PARL";
			col.Zoom = "Welririx.Billing.ManageLineItemInfoviewerApplet";
			col.SortProviderAs = "Adjustment.LineItem.LineItemSetup.Code";
			grdGrid.Columns.Add(col);

			col = new GridColumn("Bill_PARL", LoadLocalString("Bill"));
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("BillTooltip");
			// Bill zooms on its own value. PreparePagedDataForGrid blanks a Bill of "1", so those
			// rows carry an empty zoom value.
			col.ZoomColumn = "Bill_PARL";
			col.Zoom = "Welririx.Billing.BillInfoViewerApplet";
			col.SortProviderAs = "Adjustment.LineItem.Bill.BillKey";
			grdGrid.Columns.Add(col);

			string sBillKey = LoadLocalString("BillKey");
			col = new GridColumn("BillKey", sBillKey);
			col.DataType = DataType.Integer;
			col.HideAlways = true;
			col.ToolTip = sBillKey;
			grdGrid.Columns.Add(col);

			string sBillType = LoadLocalString("BillType");
			col = new GridColumn("BillType_PARL", sBillType);
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = sBillType;
			col.SortProviderAs = "BillType";
			// Sorted on the client. The custom sort function below also handles a BillType field
			// when sorting goes through the pager.
			col.SortMethod = GridColumnSortMethod.Client;
			grdGrid.Columns.Add(col);

			string adjKeyColumn = LoadLocalString("AdjustmentKey");
			// Filled only for account rows. Deposit rows get 1 here, and their real key goes in
			// the DepositAdjustmentKey column.
			col = new GridColumn("AdjustmentKey_PARL", adjKeyColumn);
			col.DataType = DataType.Integer;
			col.HideAlways = true;
			col.ToolTip = adjKeyColumn;
			grdGrid.Columns.Add(col);

			string dAdjKeyColumn = LoadLocalString("DepositAdjustmentKey");
			// Filled only for deposit rows. ZoomToDoListGrid reads it for keys with the D prefix.
			col = new GridColumn("DepositAdjustmentKey_PARL", dAdjKeyColumn);
			col.DataType = DataType.Integer;
			col.HideAlways = true;
			col.ToolTip = adjKeyColumn;
			grdGrid.Columns.Add(col);

			col = new GridColumn("Amount_PARL", LoadLocalString("Amount"));
			col.DataType = DataType.Decimal;
			col.Format = GridColumn.TextFormats.Currency;
			col.DecimalPlaces = 2;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("AmountTooltip");
			col.ZoomAccessID = 34400;
			// The Amount zoom targets the account adjustment key. ZoomToDoListGrid handles deposit
			// rows itself by opening the deposit viewer.
			col.ZoomColumn = "AdjustmentKey_PARL";
			col.Zoom = "Welririx.Billing.AdjustmentInfoviewerApplet";
			col.ZoomRule = "OnToDoListOpenInfoviewers";
			col.SortProviderAs = "Adjustment.Amount";
			grdGrid.Columns.Add(col);

			col = new GridColumn("ApprovalAmount_PARL", LoadLocalString("ApprovalAmount"));
			col.DataType = DataType.Decimal;
			col.Format = GridColumn.TextFormats.Currency;
			col.DecimalPlaces = 2;
			col.HideAlways = true;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("ApprovalAmountTooltip");
			col.SortProviderAs = "Adjustment.ApprovalAmount";
			grdGrid.Columns.Add(col);

			col = new GridColumn("Priority_PARL", LoadLocalString("Priority"));
			col.DataType = DataType.String;
			col.Width = new Unit(110, UnitType.Pixel);
			col.ToolTip = LoadLocalString("Priority");
			col.SortMethod = GridColumnSortMethod.Client;
			col.SortProviderAs = "Adjustment.Priority";
			grdGrid.Columns.Add(col);

			string sAdjustmentsCountColumn = LoadLocalString("AdjustmentsCount");
			col = new GridColumn("AdjustmentsCount_PARL", sAdjustmentsCountColumn);
			col.DataType = DataType.Integer;
			col.Format = GridColumn.TextFormats.Number;
			col.Width = new Unit(110, UnitType.Pixel);
			col.ToolTip = sAdjustmentsCountColumn;
			col.HideAlways = true;
			col.SortMethod = GridColumnSortMethod.None;
			grdGrid.Columns.Add(col);

			col = new GridColumn("SourceType_PARL", LoadLocalString("SourceType"));
			col.DataType = DataType.String;
			col.Width = new Unit(110, UnitType.Pixel);
			col.ToolTip = LoadLocalString("SourceTypeTooltip");
			col.SortMethod = GridColumnSortMethod.None;
			grdGrid.Columns.Add(col);

			// Hidden source of the key prefix; PreparePagedDataForGrid reads TRANTABLE to build
			// the composite key and to choose Account or Deposit.
			col = new GridColumn("TRANTABLE", "TRANTABLE");
			col.HideAlways = true;
			grdGrid.Columns.Add(col);

			col = new GridColumn("AdjustmentType_PARL", LoadLocalString("AdjustmentType"));
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("AdjustmentTypeTooltip");
			col.SortProviderAs = "Adjustment.AdjustmentTypeSetup.Code";
			grdGrid.Columns.Add(col);

			col = new GridColumn("Reason_PARL", LoadLocalString("Reason"));
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("ReasonTooltip");
			col.SortProviderAs = "Adjustment.Reason.Code";
			grdGrid.Columns.Add(col);

			col = new GridColumn("DisplayStatus_PARL", LoadLocalString("DisplayStatus"));
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("DisplayStatusTooltip");
			col.SortProviderAs = "Status";
			// Rendered as HTML because PreparePagedDataForGrid fills this column with colored font
			// markup.
			col.ShowAsHTML = true;
			grdGrid.Columns.Add(col);

			col = new GridColumn("ApprovedRejectedBy", LoadLocalString("ApprovedRejectedBy"));
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("ApprovedRejectedByTooltip");
			col.SortMethod = GridColumnSortMethod.None;
			grdGrid.Columns.Add(col);

			col = new GridColumn("ApprovedRejectedDttm", LoadLocalString("ApprovedRejectedDttm"));
			col.DataType = DataType.DateTime;
			col.Format = GridColumn.TextFormats.DateTimeCustom;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("ApprovedRejectedDttmTooltip");
			col.SortMethod = Welririx.UI.Web.Controls.GridColumnSortMethod.None;
			grdGrid.Columns.Add(col);

			col = new GridColumn("ApprovedRejectedComments", LoadLocalString("ApprovedRejectedComments"));
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.UseHTMLEditor = true;
			col.ToolTip = LoadLocalString("ApprovedRejectedCommentsTooltip");
			col.SortMethod = Welririx.UI.Web.Controls.GridColumnSortMethod.None;
			grdGrid.Columns.Add(col);

			col = new GridColumn("SubmissionDateTime_PARL", LoadLocalString("SubmissionDateTime"));
			col.DataType = DataType.DateTime;
			col.Format = GridColumn.TextFormats.DateTimeCustom;
			col.Width = new Unit(75, UnitType.Pixel);
			col.ToolTip = LoadLocalString("SubmissionDateTimeTooltip");
			col.SortProviderAs = "SubmissionDateTime";
			grdGrid.Columns.Add(col);
			// set the default sort by submissiondate
			grdGrid.SortColumn = "SubmissionDateTime_PARL";
			grdGrid.SortAscending = false;

			string sSubmissionComments = LoadLocalString("SubmissionComments");
			col = new GridColumn("SubmissionComments_PARL", sSubmissionComments);
			col.DataType = DataType.String;
			col.Width = new Unit(75, UnitType.Pixel);
			col.UseHTMLEditor = true;
			col.ToolTip = LoadLocalString("SubmissionCommentsTooltip");
			col.SortMethod = Welririx.UI.Web.Controls.GridColumnSortMethod.None;
			grdGrid.Columns.Add(col);

			#endregion

			DataTablePager reviewedAdjustments = null;
			result += LoadReviewedAdjustments(out reviewedAdjustments);

			if (result.IsSuccess && null != reviewedAdjustments)
			{
				// Replaces the pager's sort so BillType becomes a free-form, case-insensitive
				// expression, and every other field goes through the standard free-form
				// conversion.
				reviewedAdjustments.ApplySortFunction = fields => reviewedAdjustments.ApplySort(
					fields,
					sortField =>
					{
						if (sortField.Field == "BillType")
						{
							var sortExpr = "BillType";
							// With several sort fields and a first field other than BillType, the
							// expression gets a leading comma so it can follow the earlier terms.
							// For example, fields [Amount, BillType] yield ",BillType" for the
							// second term, while [BillType, Amount] yield "BillType".
							if (fields.Length > 1 && fields[0].Field != "BillType")
							{
								sortExpr = "," + sortExpr;
							}
							var idOpFreeForm = new IDOpFreeForm(sortExpr);
							idOpFreeForm.OrderBy = sortField.Direction;
							idOpFreeForm.IsCaseInsensitive = true;
							return idOpFreeForm;
						}
						else
						{
							return sortField.ConvertToOperative(IDOperativeType.FreeForm);
						}
					});
				// Hands the already translated first page to the grid. Later pages are translated
				// by the AfterPage handler attached in LoadReviewedAdjustments.
				result += grdGrid.AddData(reviewedAdjustments);
			}

			return result;
		}

		/// <summary>
		/// Opens the adjustment info viewer for the selected row. Deposit keys open the deposit
		/// viewer and all other keys open the account viewer.
		/// </summary>
		public Result ZoomToDoListGrid(string p_sGridId)
		{
			Result result = Result.Success;

			object objGridState = GetControlValueContaining(p_sGridId);

			if (objGridState != null)
			{
				GridState gsPendingList = objGridState as GridState;
				if (gsPendingList != null && gsPendingList.SelectedRows.Count > 0)
				{
					// SelectedKey may name only one of several selected rows, so the loop looks
					// for the row whose composite key matches it.
					object selectedKey = gsPendingList.SelectedKey;

					if (null != selectedKey)
					{
						string strSelectedKey = Converter.CastToString(selectedKey);

						foreach (GridState.GridRow grSelectedRow in gsPendingList.SelectedRows)
						{
							if (Converter.CastToString(grSelectedRow.Cells["ReviewedAdjustmentApprovalKey"].Value).Equals(strSelectedKey))
							{
								string[] arrKeyType = Converter.CastToString(selectedKey).Split('_');
								// A key without an underscore has no type prefix, so nothing is
								// opened.
								if (arrKeyType.Length <= 1)
								{
									break;
								}
								else if (arrKeyType[0].Equals(Converter.CastToString('D')))
								{
									object objAdjKey = grSelectedRow.Cells["DepositAdjustmentKey_PARL"].Value;
									if (null == objAdjKey)
									{
										break;
									}
									// Records the deposit key column as the last zoom column
									// before the viewer opens.
									gsPendingList.LastZoomColumn = "DepositAdjustmentKey_PARL";
									// Convert the string to an integer
									int iAdjKey = Converter.CastToInt(objAdjKey);

									// Open the details of the deposit adjustment
									CallChildApplet("Welririx.Billing.DepositAdjustmentInfoviewerApplet", null, iAdjKey);
									break;
								}
								else
								{
									// Any prefix other than D, such as "A_17", is treated as an
									// account adjustment and uses AdjustmentKey_PARL.
									object objAdjKey = grSelectedRow.Cells["AdjustmentKey_PARL"].Value;
									if (null == objAdjKey)
									{
										break;
									}

									// Convert the string to an integer
									int iAdjKey = Converter.CastToInt(objAdjKey);

									// Open the details of the adjustment
									CallChildApplet("Welririx.Billing.AdjustmentInfoviewerApplet", null, iAdjKey);
									// The viewer call's result is not added to the returned
									// Result, and the loop stops after the first match.
									break;
								}
							}
						}
					}
				}
			}
			return result;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Loads the review adjustments
		/// </summary>
		private Result LoadReviewedAdjustments(out DataTablePager reviewedAdjustments)
		{
			Result result = Result.Success;

			// initialize the return value
			reviewedAdjustments = null;

			// Resolved by the id registered in SetDefaultValues. If it is missing, an error Result
			// is returned and no data is loaded.
			IAdjustment adjComp = CompList.GetByID(Adjustment) as IAdjustment;
			// Both bounds start at NullDefault.DecimalDefault and keep it when the preference is
			// missing, blank or not a string.
			decimal decFromAmount = NullDefault.DecimalDefault;
			decimal decToAmount = NullDefault.DecimalDefault;
			if (null != adjComp)
			{
				// From Amount
				if (!string.IsNullOrWhiteSpace(CurrentUser.Preferences.Get(new[] { MyDorverenAdjustmentsReviewedFilterApplet.ApprovalAmtFrom }) as string))
				{
					// decimal.TryParse sets its output to 0 on failure, so a stored "abc" gives a
					// lower bound of 0 rather than the default, while "12.50" gives 12.50.
					decimal.TryParse(CurrentUser.Preferences.Get(new[] { MyDorverenAdjustmentsReviewedFilterApplet.ApprovalAmtFrom }).ToString(), out decFromAmount);
				}
				// To Amount 
				if (!string.IsNullOrWhiteSpace(CurrentUser.Preferences.Get(new[] { MyDorverenAdjustmentsReviewedFilterApplet.ApprovalAmtTo }) as string))
				{
					decimal.TryParse(CurrentUser.Preferences.Get(new[] { MyDorverenAdjustmentsReviewedFilterApplet.ApprovalAmtTo }).ToString(), out decToAmount);
				}
				
				// The adjustment component fills the pager with reviewed rows between the two
				// amounts.
				result += adjComp.GetReviewedAdjustments(ref reviewedAdjustments, decFromAmount, decToAmount);

				if (result.IsSuccess && null != reviewedAdjustments)
				{
					// Each loaded pager gets its own handler, so every later page fetched by the
					// pager also receives the derived columns.
					reviewedAdjustments.AfterPage += new EventHandler<PagerEventArgs>(GridAfterPageEvent);
					// The first page is translated here because AfterPage fires only for later
					// page loads.
					translateDataTablePagerColumns(reviewedAdjustments);
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Adjustment component is null in LoadReviewedAdjustments().");
			}

			return result;
		}

		/// <summary>
		/// Runs after the pager fetches a new page and fills the derived columns for the rows of
		/// that page.
		/// </summary>
		private void GridAfterPageEvent(object sender, PagerEventArgs e)
		{
			// An "as" cast, so a pager of another type gives null, which
			// translateDataTablePagerColumns would then dereference.
			DataTablePager pager = e.Pager as DataTablePager;
			translateDataTablePagerColumns(pager);
		}

		/// <summary>
		/// Ensures the derived columns exist, fills them for every row on the current page and then
		/// accepts the changes.
		/// </summary>
		private void translateDataTablePagerColumns(DataTablePager dataTablePager)
		{
			AddDerivedColumns(dataTablePager);

			for (int iRow = 0; iRow < dataTablePager.Rows.Count; ++iRow)
			{
				DataRow dr = dataTablePager.Rows[iRow];
				PreparePagedDataForGrid(dr);
			}

			// Accepting the changes marks the derived values as unchanged, so they are not
			// reported as user edits.
			dataTablePager.AcceptChanges();
		}

		/// <summary>
		/// Adds each derived column only if it is missing, because DataColumnCollection.Add throws
		/// on a duplicate name and this runs again for every page.
		/// </summary>
		private static void AddDerivedColumns(DataTablePager dataTablePager)
		{
			// A string key, because it joins TRANTABLE and the approval key, for example "A_17".
			if (dataTablePager.Columns.IndexOf("ReviewedAdjustmentApprovalKey") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("ReviewedAdjustmentApprovalKey", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("AdjustmentKey_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("AdjustmentKey_PARL", typeof(long)));
			}
			if (dataTablePager.Columns.IndexOf("DepositAdjustmentKey_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("DepositAdjustmentKey_PARL", typeof(long)));
			}
			if (dataTablePager.Columns.IndexOf("DisplayStatus_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("DisplayStatus_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("ApprovedRejectedBy") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("ApprovedRejectedBy", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("ApprovedRejectedDttm") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("ApprovedRejectedDttm", typeof(DateTime)));
			}
			if (dataTablePager.Columns.IndexOf("ApprovedRejectedComments") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("ApprovedRejectedComments", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("Type") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("Type", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("AccountKey_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("AccountKey_PARL", typeof(long)));
			}
			if (dataTablePager.Columns.IndexOf("AccountNumber_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("AccountNumber_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("LineItemKey_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("LineItemKey_PARL", typeof(long)));
			}
			if (dataTablePager.Columns.IndexOf("LineItem_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("LineItem_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("Bill_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("Bill_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("BillType_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("BillType_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("Amount_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("Amount_PARL", typeof(decimal)));
			}
			if (dataTablePager.Columns.IndexOf("ApprovalAmount_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("ApprovalAmount_PARL", typeof(decimal)));
			}
			if (dataTablePager.Columns.IndexOf("Priority_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("Priority_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("AdjustmentsCount_PARL") < 0)
			{
				// Typed as string here, while the grid column declares Integer.
				dataTablePager.Columns.Add(new DataColumn("AdjustmentsCount_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("SourceType_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("SourceType_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("AdjustmentType_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("AdjustmentType_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("Reason_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("Reason_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("SubmissionDateTime_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("SubmissionDateTime_PARL", typeof(DateTime)));
			}
			if (dataTablePager.Columns.IndexOf("SubmissionComments_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("SubmissionComments_PARL", typeof(string)));
			}
			if (dataTablePager.Columns.IndexOf("Status_PARL") < 0)
			{
				dataTablePager.Columns.Add(new DataColumn("Status_PARL", typeof(string)));
			}
		}

		/// <summary>
		/// Copies one source row into the grid's derived columns. The row must already hold
		/// TRANTABLE, AdjustmentApprovalKey, Status and the other source columns read below, or the
		/// DataRow indexer throws.
		/// </summary>
		private static void PreparePagedDataForGrid(DataRow dr)
		{
			// Unique key for grid.
			var transactionTable = Convert.ToString(dr["TRANTABLE"]);

			// Approval keys from the account and deposit tables can share a number, so the table
			// prefix keeps keys unique. For example, "A" and 17 give "A_17".
			dr["ReviewedAdjustmentApprovalKey"] = transactionTable + "_" + Convert.ToString(dr["AdjustmentApprovalKey"]);

			// Only "A" counts as approved. Every other status, including null, is shown as
			// rejected and takes the rejection fields.
			if (Convert.ToString(dr["Status"]) == "A")
			{
				dr["DisplayStatus_PARL"] = "<font color=green>Approved</font>";
				dr["ApprovedRejectedBy"] = dr["ApprovedBy"];
				dr["ApprovedRejectedDttm"] = dr["ApprovalDateTime"];
				dr["ApprovedRejectedComments"] = dr["ApprovalComments"];
			}
			else
			{
				dr["DisplayStatus_PARL"] = "<font color=red>Rejected</font>";
				dr["ApprovedRejectedBy"] = dr["RejectedBy"];
				dr["ApprovedRejectedDttm"] = dr["RejectionDateTime"];
				dr["ApprovedRejectedComments"] = dr["RejectionComments"];
			}

			/*
			** for account adjustments, when source type is account, if adjustmentscount is greater than 1 change source type to package
			*/
			if (Converter.CastToString(dr["SourceType"]) == "Account" &&
				Converter.ConvertToInt32(dr["AdjustmentsCount"]) > 1)
			{
				dr["SourceType"] = "Package";
			}

			// Only TRANTABLE "A" is an account row here, while the Done and zoom handlers treat
			// every prefix other than "D" as an account.
			if (transactionTable == "A")
			{
				dr["Type"] = "Account";
				dr["AdjustmentKey_PARL"] = dr["AdjustmentKey"];
			}
			else
			{
				dr["Type"] = "Deposit";
				// The deposit key is copied before AdjustmentKey is overwritten with 1. Reversing
				// these lines would lose the real key.
				dr["DepositAdjustmentKey_PARL"] = dr["AdjustmentKey"];
				dr["AdjustmentKey"] = 1;
				dr["AdjustmentKey_PARL"] = 1;
			}

			// A Bill of "1" is blanked before being copied into Bill_PARL, so it shows as empty.
			if (dr["Bill"].ToString().Equals("1"))
			{
				dr["Bill"] = string.Empty;
			}

			dr["AccountKey_PARL"] = dr["AccountKey"];
			dr["AccountNumber_PARL"] = dr["AccountNumber"];

			dr["LineItemKey_PARL"] = dr["LineItemKey"];
			dr["LineItem_PARL"] = dr["LineItem"];
			dr["Bill_PARL"] = dr["Bill"];
			dr["BillType_PARL"] = dr["BillType"];

			dr["Amount_PARL"] = dr["Amount"];
			dr["ApprovalAmount_PARL"] = dr["ApprovalAmount"];
			dr["Priority_PARL"] = dr["Priority"];
			dr["AdjustmentsCount_PARL"] = dr["AdjustmentsCount"];

			dr["SourceType_PARL"] = dr["SourceType"];
			dr["AdjustmentType_PARL"] = dr["AdjustmentType"];
			dr["Reason_PARL"] = dr["Reason"];

			dr["SubmissionDateTime_PARL"] = dr["SubmissionDateTime"];
			dr["SubmissionComments_PARL"] = dr["SubmissionComments"];

			// The raw status code is kept beside the HTML display text.
			dr["Status_PARL"] = dr["Status"];
		}

		/// <summary>
		/// Has no checks and always succeeds.
		/// </summary>
		public Result OnValidate()
		{
			Result result = Result.Success;
			return result;
		}

		/// <summary>
		/// Populate toDoListActionCommands
		/// </summary>
		public Result PopulateToDoListActionCommands(MenuCommandCollection p_commands)
		{
			Result result = Result.Success;

			// The second argument of each command matches the name of a public handler in this
			// class, so renaming a handler means changing the string too.
			p_commands.Add(new MenuCommand("Done", "OnClickDoneReviewedAdjustment"));
			p_commands.Add(new MenuCommand("Resubmit", "OnClickResubmitReviewedAdjustment"));

			return result;
		}

		/// <summary>
		/// Reloads the to do list grid
		/// </summary>
		public Result UpdateToDoListGrid(string p_gridId, GridState p_gsState, IAccessUser p_user, StringDictionary p_parameters)
		{
			// Refreshes the grid state it is given: it loads fresh data, replaces the rows and
			// clears the selection. If the load fails, the state is left unchanged.
			Result result = Result.Success;

			DataTablePager pager = null;
			result += LoadReviewedAdjustments(out pager);

			if (result.IsSuccess && null != pager)
			{
				result += p_gsState.AddData(pager);
				result += p_gsState.ClearSelections();
			}

			return result;
		}

		/// <summary>
		/// Display Message
		/// </summary>
		private Result DisplayMessage(string sMsgID)
		{
			Result result = Result.Success;

			string sMsgText = null;

			if (ServerApplication.Strings != null)
			{
				result += ServerApplication.Strings.LoadLocalString(ref sMsgText, this, sMsgID);
			}
			if (result.IsSuccess && sMsgText != null && sMsgText.Length > 0)
			{
				result += OpenMessageBox(sMsgText);
			}

			return result;
		}

		/// <summary>
		/// Reload To Do List Grid
		/// </summary>
		private Result ReloadToDoListGrid(string p_sGridID)
		{
			// Like UpdateToDoListGrid, but finds the grid state by id among the posted control
			// values. The selection is cleared because rows marked done may no longer be in the
			// list.
			Result result = Result.Success;

			object objGridState = GetControlValueContaining(p_sGridID);
			if (objGridState != null)
			{
				GridState gsPendingList = (GridState)objGridState;
				if (null != gsPendingList)
				{
					DataTablePager reviewedAdjustments = null;
					result += LoadReviewedAdjustments(out reviewedAdjustments);

					if (result.IsSuccess && null != reviewedAdjustments)
					{
						result += gsPendingList.AddData(reviewedAdjustments);
						result += gsPendingList.ClearSelections();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Marks the selected adjustments as done
		/// </summary>
		/// <param name="p_gsPendingList">
		/// </param>
		private Result DoneAdjustments(GridState p_gsPendingList)
		{
			Result result = Result.Success;

			foreach (GridState.GridRow grSelectedRow in p_gsPendingList.SelectedRows)
			{
				object selectedKey = grSelectedRow.Cells["ReviewedAdjustmentApprovalKey"].Value;
				if (null != selectedKey)
				{
					// For example, "D_42" splits into ["D","42"] and calls
					// DoneDepositAdjustment(42), and "A_17" calls DoneAccountAdjustment(17).
					string[] arrKeyType = Converter.CastToString(selectedKey).Split('_');
					if (arrKeyType.Length > 1)
					{
						if (arrKeyType[0].Equals(Converter.CastToString('D')))
						{
							result += DoneDepositAdjustment(Converter.CastToInt(arrKeyType[1]));
						}
						else
						{
							result += DoneAccountAdjustment(Converter.CastToInt(arrKeyType[1]));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Creates a new approval component for the current user, loads it by the approval key and
		/// marks it done only if the load found data. On no data it does nothing more and returns
		/// the load result.
		/// </summary>
		private Result DoneAccountAdjustment(int p_iSelectedKey)
		{
			Result result = Result.Success;
			var adjApproval = (IAdjustmentApproval)NewComponent(m_AdjustmentApprovalMoniker, CurrentUser);
			if (null != adjApproval)
			{
				// Assign the selected key to the component.
				adjApproval.AdjustmentApprovalKey = p_iSelectedKey;

				// Load all data for the component from the database
				result += adjApproval.LoadByKey();
				if (result.IsSuccess && !result.IsNoDataFound)
				{
					result += adjApproval.DonePendingAdjustment();
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "AdjustmentApproval component is null in DoneAccountAdjustment().");
			}
			return result;
		}

		/// <summary>
		/// The deposit counterpart of DoneAccountAdjustment, using the deposit approval moniker and
		/// key property.
		/// </summary>
		private Result DoneDepositAdjustment(int p_iSelectedKey)
		{
			Result result = Result.Success;
			var depositAdjApproval = (IDepositAdjustmentApproval)NewComponent(m_DepositAdjustmentApprovalMoniker, CurrentUser);
			if (null != depositAdjApproval)
			{
				// Assign the selected key to the component.
				depositAdjApproval.DepositAdjustmentApprovalKey = p_iSelectedKey;

				// Load all data for the component from the database
				result += depositAdjApproval.LoadByKey();
				if (result.IsSuccess && !result.IsNoDataFound)
				{
					result += depositAdjApproval.DonePendingDepositAdjustment();
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "DepositAdjustmentApproval component is null in DoneDepositAdjustment().");
			}
			return result;
		}

		/// <summary>
		/// Structure for Result Codes
		/// </summary>
		public struct ResultCodesApplet
		{
			/// <summary>
			/// Code used in the error Results this applet builds when a component is null.
			/// </summary>
			public static Int64 NULLComponent = 0;
			public static Int64 FAILEDOperation = 1;
		}
		#endregion Private Methods
	}
	#endregion Reviewed List
}
