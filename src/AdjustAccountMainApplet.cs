/*
 * Drives a modal web page that posts a billing adjustment against one account. InitView checks the
 * adjust privilege, saves the account key in page state and opens the modal. On first load,
 * SetControlsOnLoad reads that key back, loads the account and seeds the shared Adjustment
 * component that SetDefaultValues registered. Change and popup handlers then fill in the bill
 * type, adjustment type, amount sign, reason, priority and adjuster, each fetching that same
 * component by its ID. OnAdjustAccountClick checks that the bill type carries the chosen
 * adjustment type, then sends the adjustment through advanced approval, an approval-link amount
 * check or a child approval applet before closing the modal.
 */
using System;
using System.Collections;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Resources;
using Welririx.Billing;

namespace Welririx.Billing
{
    /// <summary>
    /// Every handler builds its Result with += and usually runs later steps only while IsSuccess
    /// holds. So the first failure skips the remaining work in a handler and is what the framework
    /// gets back.
    /// </summary>
    public class AdjustAccountMainApplet : ChildVisualApplet
    {
        #region Constants

        //--------------------------------------------------------------------------------------------------------------------
        // KEYS
        //--------------------------------------------------------------------------------------------------------------------
        const string m_BILLTYPESMoniker = "Welririx.Billing.BillTypeCollection";
        const string m_BILLTYPELINEITEMSETUPSMoniker = "Welririx.Billing.BillTypeLineItemSetupCollection";

        /// <summary>
        /// Line item search applet opened by OnAdjustmentTypePopupSelect; the selection returns
        /// through OnAdjustmentTypePopupClose.
        /// </summary>
        const string m_LINEITEMSEARCHApplet = "Welririx.Billing.LineItemSearchApplet";
        /// <summary>
        /// Bill type lookup applet opened by OnBillTypePopupSelect; the selection returns through
        /// OnBillTypePopupClose.
        /// </summary>
        const string m_BILLTYPESEARCHApplet = "Welririx.Billing.TransactionLookupBillTypePopupApplet";
        //--------------------------------------------------------------------------------------------------------------------
        // STATE KEYS
        //--------------------------------------------------------------------------------------------------------------------
        const string m_STATE_AccountKey = "AccountKey";

        //--------------------------------------------------------------------------------------------------------------------
        // COMPONENT KEYS
        //--------------------------------------------------------------------------------------------------------------------
        const string m_OBJ_Adjustment = "Adjustment";

        //--------------------------------------------------------------------------------------------------------------------
        // COMPONENT MONIKERS
        //--------------------------------------------------------------------------------------------------------------------
        const string m_MON_Adjustment = "Welririx.Billing.Adjustment";
        /// <summary>
        /// Moniker SetControlsOnLoad uses to create and load the account whose key InvalidView
        /// saved in state.
        /// </summary>
        const string m_MON_Account = "Welririx.Billing.Account";

        //--------------------------------------------------------------------------------------------------------------------
        // CONTROL IDs
        //--------------------------------------------------------------------------------------------------------------------
        const string m_BILLTYPEEditBox = "ebBillType";
        const string m_BILLTYPEDESCRIPTIONEditBox = "ebBillTypeDescription";
        /// <summary>
        /// Most handlers pass these IDs through GetDecoratedName before reading or writing a
        /// control. SetLocalValidationMessage receives them undecorated when it queues focus and
        /// validation commands.
        /// </summary>
        const string m_ADJUSTMENTTYPEEditBox = "ebAdjustmentType";
        const string m_ADJUSTMENTAMOUNTEditBox = "ebTransaction";
        const string REASON_EDITBOX = "ebReason";
        const string PRIORITY_EDITBOX = "ebPriority";
        const string REASON_DESC_EDITBOX = "ebReasonDesc";
        const string PRIORITY_DESCRIPTION_EDITBOX = "ebPriorityDesc";


        /// <summary>
        /// Dimensions InitView passes to OpenModalWindow when it opens the adjustment page.
        /// </summary>
        const int WIDTH = 607;
        const int HEIGHT = 632;

        //--------------------------------------------------------------------------------------------------------------------
        // PAGE PATH
        //--------------------------------------------------------------------------------------------------------------------
        const string m_sADJUST_ACCOUNT_BLANKPage = "/AdjustAccountBlank.ascx";
        const string m_sADJUST_ACCOUNT_COMMENTSPage = "/AdjustAccountComments.ascx";

        #endregion

        /// <summary>
        /// Page opened as the modal, built from the base PagePath; InitView hands it to
        /// OpenModalWindow.
        /// </summary>
        protected override string PageUrl
        {
            get { return PagePath + "/AdjustAccountMain.aspx"; }
        }   
        
        public AdjustAccountMainApplet()
        {
        }

        /// <summary>
        /// Registers the Adjustment component under the ID "Adjustment", but only after the base
        /// defaults succeed. Every handler below fetches the component through CompList.GetByID
        /// with that ID and reports a ComponentIsNull error when it is absent.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;

            result += base.SetDefaultValues();

            if (result.IsSuccess)
            {
                // Comps
                CompList.Add(m_MON_Adjustment, m_OBJ_Adjustment);
            }

            return result;
        }

        /// <summary>
        /// Removes the saved account key along with the base state, so a later InitView cannot pick
        /// up the previous account.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            ClearStateValue(m_STATE_AccountKey);
        }

        #region Public Methods
        /// <summary>
        /// Entry point for the parent. Without the ACCOUNT_ADJUST privilege it returns Success
        /// without saving the key or opening anything, so Success alone does not mean the modal
        /// opened. The key must be saved before OpenModalWindow, because SetControlsOnLoad reads it
        /// back from state on the page's first load.
        /// </summary>
        public Result InitView(int iAccountKey)
        {
            Result result = Result.Success;

            //Security check to ensure that user has  privileges to adjust account.
            if (CurrentUser.HasAccess(SecurityPrivilegeKeys.ACCOUNT_ADJUST))
            {

                SaveStateValue(m_STATE_AccountKey, iAccountKey);

                string sTitle = NullDefault.StringDefault;
                // The title is the localized string AccountAdjustmentPageTitle. A failed lookup is
                // added to the result, but OpenModalWindow is still called because it has no
                // IsSuccess guard.
                result += ServerApplication.Strings.LoadLocalString(ref sTitle, this, "AccountAdjustmentPageTitle");
                result += OpenModalWindow(PageUrl, WIDTH, HEIGHT, sTitle);
            }
            return result;
        }

        #endregion

        #region Event Handling Methods

        /// <summary>
        /// Fills the controls only after the base first-load work succeeds. This is where the
        /// account key saved by InitView is used.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result += base.InitialLoad();

            if (result.IsSuccess)
            {
                result += SetControlsOnLoad();
            }

            return result;
        }

        #region Button Clicks

        /// <summary>
        /// When ValidatePageControls fails, nothing else runs and the method returns Success.
        /// Otherwise the bill type must list the chosen adjustment type among its line item setups,
        /// and the setup key must be above 1. Either failure puts a validation message on the
        /// adjustment type box instead of returning an error.
        /// </summary>
        public Result OnAdjustAccountClick()
        {
            Result result = Result.Success;

            //Required Field Validation 
            if (ValidatePageControls())
            {
                // The working adjustment is the component registered in SetDefaultValues and holds
                // whatever the other handlers have written into it.
                IAdjustment objAdjustment = (IAdjustment)CompList.GetByID(m_OBJ_Adjustment);
                if (objAdjustment != null)
                {
                    bool bIsLineItemAssociated = NullDefault.BoolDefault;
                    // check lineitemsetup is associated to billtype
                    result += ValidateBillTypeLineItemSetupAssociation(objAdjustment, out bIsLineItemAssociated);

                    if (result.IsSuccess)
                    {
                        if (bIsLineItemAssociated)
                        {
                            // A line item setup key of 1 or less is rejected with the
                            // InvalidAdjustmentType message on the adjustment type box.
                            if (objAdjustment.AdjustmentTypeSetup.LineItemSetupKey > 1)
                            {
                                //Check whether approval is complete and generate advanced approval.
                                IAdvancedApproval objAdvancedApproval = objAdjustment.GetAdvanceApprovalInstance();
                                // When the adjustment supplies an advanced approval instance, that
                                // path decides the outcome and the approval link collection below
                                // is never consulted.
                                if (objAdvancedApproval != null)
                                {
                                    // Approval is judged on the magnitude. For example, a credit
                                    // of -250 and a debit of 250 both set ApprovalAmount to 250
                                    // before Submit.
                                    objAdjustment.ApprovalAmount = Math.Abs(objAdjustment.Amount);

                                    result += objAdvancedApproval.Submit(true);
                                    // After a successful Submit, a target approval level key above
                                    // 1 hands the adjustment to the approval child applet, whose
                                    // close callback shuts this modal. Any other level adds the
                                    // approval record directly and closes the modal here, but only
                                    // if Add succeeds.
                                    if (result.IsSuccess && objAdjustment.TargetLevel.ApprovalLevelKey > 1)
                                    {
                                        result += CallChildApplet("Welririx.Billing.AdjustAccountAdjustmentApprovalApplet", OnAdjustmentApprovalPopupClose, objAdjustment);
                                    }
                                    else if (result.IsSuccess)
                                    {
                                        result += objAdvancedApproval.Add();
                                        if (result.IsSuccess)
                                        {
                                            result += CloseModalView(true);
                                        }
                                    }
                                }
                                else
                                {
                                    bool bApproved = NullDefault.BoolDefault;
                                    // Without advanced approval, the approval link collection for
                                    // the adjustment's line item setup checks the adjustment's
                                    // signed Amount against its maximum and reports the outcome
                                    // through bApproved.
                                    IApprovalLinkCollection objApprovalLinkCollection = (IApprovalLinkCollection)NewComponent("Welririx.Billing.ApprovalLinkCollection", CurrentUser);
                                    if (objApprovalLinkCollection != null)
                                    {
                                        objApprovalLinkCollection.LineItemSetup = objAdjustment.AdjustmentTypeSetup.LineItemSetupKey;
                                        result += objApprovalLinkCollection.CheckMaxAmount(objAdjustment.Amount, ref bApproved);
                                    }
                                    else
                                    {
                                        // A missing collection becomes a ComponentIsNull error, so
                                        // the IsSuccess branch below is skipped and this error is
                                        // returned.
                                        result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("ApprovalLinkCollectionNullOnAdjustAccountClick"));
                                    }

                                    // Default the value so that if the approval link is not found the adjustment gets added without any approvals.
                                    bool bApprovalLinkNotFound = false;
                                    // When CheckMaxAmount returns either approval-link-not-found
                                    // code and the result still counts as success, this flag later
                                    // skips the account-key and adjustment-type approval steps.
                                    if (result.Code == BillingSubsystem.ErrorCodes.APPROVALLINKNOTFOUND.COMPONENTNOTFOUND ||
                                         result.Code == BillingSubsystem.ErrorCodes.APPROVALLINKNOTFOUND.ENTITYNOTFOUND)
                                    {
                                        bApprovalLinkNotFound = true;
                                    }

                                    if (result.IsSuccess)
                                    {
                                        if (bApproved)
                                        {
                                            if (!bApprovalLinkNotFound)
                                            {
                                                // The account key comes from page state, not from
                                                // the adjustment's loaded account. The adjuster is
                                                // also recorded as the status owner before the
                                                // adjustment type decides whether more approval is
                                                // needed.
                                                int iAccountKey = Converter.CastToInt(GetStateValue(m_STATE_AccountKey));
                                                objAdjustment.Account.AccountKey = iAccountKey;
                                                //Exclude adjustment from appearing as approver's task.
                                                objAdjustment.IsFullyPaid = false;
                                                objAdjustment.StatusBy.EmployeeID = objAdjustment.AdjustedBy.EmployeeID;
                                                //Check for approval, based on adjustment amount and adjustment type
                                                result += objAdjustment.AdjustmentTypeSetup.CheckForApproval(objAdjustment.Amount, ref bApproved);
                                            }
                                            if (result.IsSuccess && bApproved)
                                            {
                                                // Resetting to Success drops any non-error codes
                                                // gathered from the approval checks before the final
                                                // Add, for example an approval-link-not-found code
                                                // that still counted as success. Only the Add and
                                                // close results are returned.
                                                result = Result.Success;
                                                objAdjustment.Status = ApprovalStatus.Approved;
                                                //Add adjustment as adjustment which did not get any more approvals.
                                                result += objAdjustment.Add(true);
                                                if (result.IsSuccess)
                                                {
                                                    result += CloseModalView(true);
                                                }
                                            }
                                            else if (result.IsSuccess)
                                            {
                                                // An adjustment that still needs approval is marked
                                                // PendingApproval and passed to the approval applet,
                                                // which closes this modal through
                                                // OnAdjustmentApprovalPopupClose.
                                                objAdjustment.Status = ApprovalStatus.PendingApproval;
                                                //open adjustment approval page
                                                result += CallChildApplet("Welririx.Billing.AdjustAccountAdjustmentApprovalApplet", OnAdjustmentApprovalPopupClose, objAdjustment);
                                            }
                                        }
                                        else
                                        {
                                            // A false bApproved from the maximum-amount check
                                            // shows the localized InvalidAmount text in a message
                                            // box. Nothing is saved and the modal stays open.
                                            result += DisplayMessage("InvalidAmount");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                result += SetLocalValidationMessage(m_ADJUSTMENTTYPEEditBox, "InvalidAdjustmentType");
                            }
                        }
                        else
                        {
                            // Reached when the bill type, after reloading, has no line item setup
                            // whose key equals the adjustment type's key.
                            result += SetLocalValidationMessage(m_ADJUSTMENTTYPEEditBox, "InvalidAdjustment");
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnAdjustAccountClick"));
                }
            }

            return result;
        }

        /// <summary>
        /// Callback from the approval child applet. Whatever it passes back is ignored, and the
        /// adjustment modal is closed.
        /// </summary>
        public Result OnAdjustmentApprovalPopupClose(params object[] arrInfo)
        {
            Result result = Result.Success;

            //close the adjustment popup
            result += CloseModalView(true);
            return result;
        }

        /// <summary>
        /// Opens the bill type lookup seeded with the bill type code currently on the adjustment;
        /// the selection comes back through OnBillTypePopupClose.
        /// </summary>
        public Result OnBillTypePopupSelect()
        {
            Result result = Result.Success;

            IAdjustment objAdjustment = CompList.GetByID(m_OBJ_Adjustment) as IAdjustment;

            if (objAdjustment != null)
            {
                result += CallChildApplet(m_BILLTYPESEARCHApplet, OnBillTypePopupClose, objAdjustment.BillType.BillType);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnBillTypePopupSelect"));
            }

            return result;
        }


        /// <summary>
        /// Copies the BillType, Description and BillTypeKey columns of the first selected row onto
        /// the adjustment's bill type. An empty argument list or no selection leaves it unchanged
        /// and still returns Success. The first argument is cast directly to GridState.
        /// </summary>
        public Result OnBillTypePopupClose(params object[] p_GridState)
        {
            Result result = Result.Success;

            IAdjustment objAdjustment = CompList.GetByID(m_OBJ_Adjustment) as IAdjustment;

            if (objAdjustment != null)
            {
                if (p_GridState != null && p_GridState.Length > 0)
                {
                    GridState stBillType = (GridState)p_GridState[0];

                    if (stBillType.SelectedRows.Count > 0)
                    {
                        objAdjustment.BillType.BillType = Converter.CastToString(stBillType.SelectedRows[0].Cells.GetByInternalColumnID("BillType").Value);                     
                        objAdjustment.BillType.Description = Converter.CastToString(stBillType.SelectedRows[0].Cells.GetByInternalColumnID("Description").Value);                       
                        // This key is what OnAdjustmentTypeChange and OnAdjustmentTypePopupSelect
                        // require to be above 1, and what the association check later reloads by.
                        objAdjustment.BillType.BillTypeKey = Converter.CastToInt(stBillType.SelectedRows[0].Cells.GetByInternalColumnID("BillTypeKey").Value);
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
        /// Resets the user-entered parts of the adjustment and blanks the three description boxes,
        /// then clears the bill type last. The account, adjustment time and adjuster set on load
        /// are left as they are. Each description box and the bill type clear run only while every
        /// earlier step succeeded.
        /// </summary>
        public Result OnClearAdjustAccountClick()
        {
            Result result = Result.Success;

            IAdjustment objAdjustment = (IAdjustment)CompList.GetByID(m_OBJ_Adjustment);
            if (objAdjustment != null)
            {
                objAdjustment.AdjustmentTypeSetup.Code = NullDefault.StringDefault;
                objAdjustment.AdjustmentTypeSetup.LineItemSetupKey = NullDefault.IntDefault;
                objAdjustment.Amount = NullDefault.DecimalDefault;
                objAdjustment.Reason.Code = NullDefault.StringDefault;
                objAdjustment.Priority.Code = NullDefault.StringDefault;
                objAdjustment.Comments.Text = NullDefault.StringDefault;

                result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), NullDefault.StringDefault);
                if (result.IsSuccess)
                {
                    result += SetControlValue(GetDecoratedName(REASON_DESC_EDITBOX), NullDefault.StringDefault);
                }
                if (result.IsSuccess)
                {
                    result += SetControlValue(GetDecoratedName(PRIORITY_DESCRIPTION_EDITBOX), NullDefault.StringDefault);
                }
                if (result.IsSuccess)
                {
                    result += objAdjustment.BillType.Clear();
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnClearAccountClick"));
            }

            return result;
        }

        /// <summary>
        /// Gathers the keys of the setups linked to the current bill type whose type indicator is
        /// Adjustment. It passes them to the line item search applet together with the current
        /// adjustment type code and the bill type's billing family.
        /// </summary>
        public Result OnAdjustmentTypePopupSelect()
        {
            Result result = Result.Success;

            IAdjustment objAdjustment = CompList.GetByID(m_OBJ_Adjustment) as IAdjustment;

            if (objAdjustment != null)
            {
                // A bill type key of 1 or less stops here, with InvalidBillType on the bill type
                // box.
                if (objAdjustment.BillType.BillTypeKey > 1)
                {
                    if (result.IsSuccess)
                    {
                        // Any exception while walking the bill type's setups becomes a
                        // FAILEDOperation error and does not propagate to the page.
                        try
                        {
                            ArrayList arrLineItemSetupKeys = new ArrayList();

                            foreach (IBillTypeLineItemSetup objBillTypeLineItemSetup in objAdjustment.BillType.BillTypeLineItemSetups)
                            {
                                if (objBillTypeLineItemSetup.LineItemSetup.TypeIndicator ==
                                        LineItemSetupTypeIndicator.Adjustment)
                                {
                                    arrLineItemSetupKeys.Add(objBillTypeLineItemSetup.LineItemSetup.LineItemSetupKey);
                                }
                            }
                            // When no adjustment-type setup is linked, the search is not opened
                            // and NoAdjustmentTypeSetupAssociated is put on the bill type box.
                            if (arrLineItemSetupKeys.Count > 0)
                            {
                                result += CallChildApplet(m_LINEITEMSEARCHApplet, OnAdjustmentTypePopupClose,
                                    LineItemSetupTypeIndicator.Adjustment,
                                    objAdjustment.AdjustmentTypeSetup.Code,
                                    true, objAdjustment.BillType.BillingFamily, arrLineItemSetupKeys, true);
                            }
                            else
                            {
                                result += SetLocalValidationMessage(m_BILLTYPEEditBox, "NoAdjustmentTypeSetupAssociated");
                            }
                        }
                        catch
                        {
                            result += new Result(this, ResultCodesApplet.FAILEDOperation,
                                ResultSeverity.Error, LoadLocalString("OperationFailedOnAdjustmentTypePopupSelect"));
                        }
                    }
                }
                else
                {
                    result += SetLocalValidationMessage(m_BILLTYPEEditBox, "InvalidBillType");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnAdjustmentTypePopupSelect"));
            }

            return result;

        }

        /// <summary>
        /// Copies the setup code and description of the first selected row into the adjustment type
        /// boxes, and stores its key on the adjustment through SetLineItemSetupKey. Each step runs
        /// only while the previous one succeeded. No selection or no arguments leaves everything
        /// unchanged.
        /// </summary>
        public Result OnAdjustmentTypePopupClose(params object[] arrInfo)
        {
            Result result = Result.Success;

            if ((arrInfo != null) && (arrInfo.Length > 0))
            {
                GridState stLineItemSetup = (GridState)arrInfo[0];

                if (stLineItemSetup.SelectedRows.Count > 0)
                {
                    // Cells are addressed here by their column names, while the bill type and
                    // reason popups use GetByInternalColumnID.
                    string sAdjustmentSetupCode = Converter.CastToString(stLineItemSetup.SelectedRows[0].Cells["LineItemSetup.Code"].Value);
                    string sAdjustmentSetupDesc = Converter.CastToString(stLineItemSetup.SelectedRows[0].Cells["LineItemSetup.Description"].Value);
                    int iAdjustmentSetupKey = Converter.CastToInt(stLineItemSetup.SelectedRows[0].Cells["LineItemSetup.LineItemSetupKey"].Value);

                    result += SetControlValue(m_ADJUSTMENTTYPEEditBox, sAdjustmentSetupCode);

                    if (result.IsSuccess)
                    {
                        result += SetControlValue("ebAdjustmentDesc", sAdjustmentSetupDesc);
                    }

                    if (result.IsSuccess)
                    {
                        result += SetLineItemSetupKey(iAdjustmentSetupKey);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the employee typed into the adjuster box and shows that employee's name. The
        /// name is blanked when the box is empty, the lookup fails or no employee matches, and a
        /// no-match also puts InvalidEmployeeID on the adjuster box. Only the name box is written
        /// here.
        /// </summary>
        public Result OnAdjustedByChange()
        {
            Result result = Result.Success;

            string strEmpID = GetControlValue(GetDecoratedName("ebAdjustedBy")).ToString();

            if (strEmpID.Length > 0)
            {
                IEmployee objEmployee = (IEmployee)NewComponent("Welririx.Resources.Employee", CurrentUser);
                if (objEmployee != null)
                {
                    objEmployee.EmployeeID = strEmpID;
                    result += objEmployee.LoadByID();
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("EmployeeNullOnAdjustedByChange"));
                }
                if (result.IsSuccess)
                {
                    // No match comes back as a successful result flagged IsNoDataFound, so this
                    // flag is tested only inside the success branch.
                    if (!result.IsNoDataFound)
                    {
                        result += SetControlValue(GetDecoratedName("ebAdjustedByName"), objEmployee.Name);
                    }
                    else
                    {
                        result += SetControlValue(GetDecoratedName("ebAdjustedByName"), NullDefault.StringDefault);
                        if (result.IsSuccess)
                        {
                            result += SetLocalValidationMessage("ebAdjustedBy", "InvalidEmployeeID");
                        }
                    }
                }
                else
                {
                    result += SetControlValue(GetDecoratedName("ebAdjustedByName"), NullDefault.StringDefault);
                }
            }
            else
            {
                result += SetControlValue(GetDecoratedName("ebAdjustedByName"), NullDefault.StringDefault);
            }

            // A multiple-found result is logged and treated as recoverable: the search popup for the
            // adjuster's employee ID opens instead of an error being shown.
            if (result.Code == BusinessComponent.ResultCodes.MultipleFound)
            {
                ServerApplication.LogEntry("OnAdjustByChange", result);
                // Replacing the logged result means a multiple-found outcome never reaches the
                // caller as an error; only the popup's result is returned.
                result = Result.Success;
                result += SystemPopupSearch("Welririx.Billing.Adjustment", "Adjustment.AdjustedBy.EmployeeID");
            }

            return result;
        }

        /// <summary>
        /// Runs when the amount changes. It re-applies the sign rule for the current adjustment
        /// type and always returns Success, even when the component is missing.
        /// </summary>
        public Result OnChangeAmount()
        {            
            IAdjustment objAdjustment = CompList.GetByID(m_OBJ_Adjustment) as IAdjustment;
            if (objAdjustment != null)
            {
                CheckAmountSign(objAdjustment);
            }
            return Result.Success;
        }
        /// <summary>
        /// Sets the sign from the adjustment type setup's designation, compared with the enum value
        /// converted to a string. With Credit, an entered 40 or -40 becomes -40; with Debit, either
        /// becomes 40. Any other designation leaves the amount as entered.
        /// </summary>
        private void CheckAmountSign(IAdjustment adjustment)
        {
            if (adjustment.AdjustmentTypeSetup.Designation.Equals(Converter.CastToString(AdjustmentDesignation.Credit)))
            {
                adjustment.Amount = -Math.Abs(adjustment.Amount);
            }
            else if (adjustment.AdjustmentTypeSetup.Designation.Equals(Converter.CastToString(AdjustmentDesignation.Debit)))
            {
                adjustment.Amount = Math.Abs(adjustment.Amount);
            }
        }

        /// <summary>
        /// Resolves a typed adjustment type code against setups with that code, an Adjustment type
        /// indicator, and an effective date of today or earlier or none. One match fills the code,
        /// description and key and re-signs the amount. Several matches hand over to the search
        /// popup. No match clears the description and key and marks the code invalid.
        /// </summary>
        public Result OnAdjustmentTypeChange()
        {
            Result result = Result.Success;

            IAdjustment objAdjustment = CompList.GetByID(m_OBJ_Adjustment) as IAdjustment;

            if (objAdjustment != null)
            {
                //Guards against selecting an invalid BillType after closing the validation error pop-up
                if (objAdjustment.BillType.BillTypeKey > 1)
                {
                    // Entering a type code is accepted only after a bill type with a key above 1
                    // is on the adjustment; otherwise InvalidBillType is put on the adjustment
                    // type box.
                    string strAdjustmentCode = GetControlValue(GetDecoratedName(m_ADJUSTMENTTYPEEditBox)).ToString();

                    if (strAdjustmentCode.Length > 0)
                    {
                        ILineItemSetupCollection objLineItemColl = (ILineItemSetupCollection)NewComponent("Welririx.Billing.LineItemSetupCollection", CurrentUser);

                        if (objLineItemColl != null)
                        {
                            // A setup must match both the code and the type indicator, and at
                            // least one of the two date conditions, which are placed in a nested
                            // OR group joined to the rest with AND.
                            DBOperativeCollection dbOperativeCollForTypeSetup = new DBOperativeCollection();
                            dbOperativeCollForTypeSetup.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.Code", ComparisonOperator.Equal, strAdjustmentCode));
                            dbOperativeCollForTypeSetup.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.TypeIndicator", ComparisonOperator.Like, LineItemSetupTypeIndicator.Adjustment));

                            DBOperativeCollection dbOperativeCollForDate = new DBOperativeCollection();
                            // DateTime.Now.Date is midnight today, so the comparison is against
                            // the start of the current day.
                            dbOperativeCollForDate.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.EffectiveDate", ComparisonOperator.LessThanEqual, DateTime.Now.Date));
                            dbOperativeCollForDate.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.EffectiveDate", ComparisonOperator.Is, "null"));
                            dbOperativeCollForTypeSetup.Add(new IDOpNestCollection(dbOperativeCollForDate, Concatinator.OR, Concatinator.AND));

                            DBOperativeCollection dbOperativeCollForOrder = new DBOperativeCollection();
                            dbOperativeCollForOrder.Add(new IDOperativeByCommonID("Billing", "LineItemSetup.LineItemSetupKey", OrderByDirection.Ascending));

                            result += objLineItemColl.Load(dbOperativeCollForTypeSetup);
                        }
                        else
                        {
                            result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("LineItemSetupNullOnAdjustmentTypeChange"));
                        }

                        // A null collection has already added an error, so this branch is skipped
                        // and the description box is blanked instead.
                        if (result.IsSuccess)
                        {
                            if (objLineItemColl.Count > 0)
                            {
                                // More than one match leaves the code ambiguous. The result is
                                // logged and reset, and the same search popup the button opens is
                                // shown so the user can pick one.
                                if (objLineItemColl.Count > 1)
                                {
                                    ServerApplication.LogEntry("OnAdjustTypeChange", result);
                                    result = Result.Success;
                                    result += OnAdjustmentTypePopupSelect();
                                }
                                else
                                {
                                    ILineItemSetup objLineItemSetup = (ILineItemSetup)objLineItemColl[0];
                                    result += SetControlValue(GetDecoratedName(m_ADJUSTMENTTYPEEditBox), objLineItemSetup.Code);
                                    result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), objLineItemSetup.Description);
                                    // The key is set before CheckAmountSign so the sign follows
                                    // the setup just chosen; SetLineItemSetupKey then writes the
                                    // same key again.
                                    objAdjustment.AdjustmentTypeSetup.LineItemSetupKey = objLineItemSetup.LineItemSetupKey;
                                    CheckAmountSign(objAdjustment);
                                    if (result.IsSuccess)
                                    {
                                        result += SetLineItemSetupKey(objLineItemSetup.LineItemSetupKey);
                                    }
                                }
                            }
                            else
                            {
                                result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), NullDefault.StringDefault);

                                if (result.IsSuccess)
                                {
                                    // With no match, the key is reset to the default int and the
                                    // code is flagged with InvalidAdjustmentType on the adjustment
                                    // type box.
                                    result += SetLineItemSetupKey(NullDefault.IntDefault);
                                    result += SetLocalValidationMessage(m_ADJUSTMENTTYPEEditBox, "InvalidAdjustmentType");                                 
                                }
                            }
                        }
                        else
                        {
                            result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), NullDefault.StringDefault);
                        }
                    }
                    else
                    {
                        result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), NullDefault.StringDefault);
                    }
                }
                else
                {
                    result += SetLocalValidationMessage(m_ADJUSTMENTTYPEEditBox, "InvalidBillType");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnAdjustmentTypeChange"));
            }

            return result;

        }

        /// <summary>
        /// Checks the typed bill type against the active bill types. When the check succeeds but
        /// reports the code invalid, the bill type is cleared and its typed code is put back, as
        /// the comment below explains. A valid code has already been copied into the adjustment by
        /// ValidateBillType.
        /// </summary>
        public Result OnBillTypeChange()
        {
            Result result = Result.Success;

            IAdjustment objAdjustment = CompList.GetByID(m_OBJ_Adjustment) as IAdjustment;

            if (objAdjustment != null)
            {
                bool bIsBillTypeValid = false;

                // Check if the entered Billtype is valid
                result += ValidateBillType(objAdjustment, out bIsBillTypeValid);

                if (result.IsSuccess && !bIsBillTypeValid)
                {
                    // Though this  is an invalid BillType , populate the bill type field with the entered value since it needs to be returned
                    // while the User gets an validation error popUp
                    string sBillType = objAdjustment.BillType.BillType;
                    result += objAdjustment.BillType.Clear();
                    if (result.IsSuccess)
                    {
                        // The typed code is put back only when Clear succeeded; otherwise the
                        // Clear error is returned.
                        objAdjustment.BillType.BillType = sBillType;
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnBillTypeChange"));
            }

            return result;

        }

        /// <summary>
        /// Looks up the typed reason code in a new AdjustmentReason component and shows its
        /// description; only the description box is written here. Input that is null or whitespace
        /// blanks the description without a lookup, and no match also puts InvalidReason on the
        /// reason box.
        /// </summary>
        public Result OnReasonChange()
        {
            Result result = Result.Success;

            string sReasonCode = GetControlValue(GetDecoratedName(REASON_EDITBOX)).ToString();
            if (!sReasonCode.IsNullOrWhitespace())
            {
                IAdjustmentReason objReason = (IAdjustmentReason)NewComponent("Welririx.Billing.AdjustmentReason", CurrentUser);
                if (objReason != null)
                {
                    objReason.Code = sReasonCode;
                    result += objReason.LoadByID();
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnReasonChange"));
                }
                if (result.IsSuccess)
                {
                    // LoadByID reports a missing code as success flagged IsNoDataFound, so the
                    // flag is tested inside the success branch.
                    if (!result.IsNoDataFound)
                    {
                        result += SetControlValue(GetDecoratedName(REASON_DESC_EDITBOX), objReason.Description);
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
        /// Same flow as OnReasonChange for the priority box. It creates the component through the
        /// generic NewComponent overload and writes only the priority description box.
        /// </summary>
        public Result OnPriorityChange()
        {
            Result result = Result.Success;

            string sPriorityCode = GetControlValue(GetDecoratedName(PRIORITY_EDITBOX)).ToString();
            if (!sPriorityCode.IsNullOrWhitespace())
            {
                IApprovalPriority objPriority = NewComponent<IApprovalPriority>(CurrentUser);
                if (objPriority != null)
                {
                    objPriority.Code = sPriorityCode;
                    result += objPriority.LoadByID();
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("ApprovalPriorityNullOnPriorityChange"));
                }
                if (result.IsSuccess)
                {
                    if (!result.IsNoDataFound)
                    {
                        result += SetControlValue(GetDecoratedName(PRIORITY_DESCRIPTION_EDITBOX), objPriority.Description);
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
        /// Opens the framework's generic search window; the chosen row comes back through
        /// OnCloseReasonPopup.
        /// </summary>
        public Result OnClickReasonPopup()
        {
            Result result = Result.Success;

            result += OpenGenericSearchWindow(new EventDelegate(OnCloseReasonPopup), true, true);

            return result;
        }

        /// <summary>
        /// Takes the Code column of the first selected row, sets it on the adjustment's own Reason,
        /// loads the reason by key and shows its description. Missing arguments, a first argument
        /// that is not a GridState, or no selection does nothing and returns Success.
        /// </summary>
        public Result OnCloseReasonPopup(params object[] p_oParams)
        {
            Result result = Result.Success;

            if (p_oParams != null && p_oParams.Length > 0)
            {
                GridState stReason = p_oParams[0] as GridState;
                if (stReason != null && stReason.SelectedRows.Count > 0)
                {
                    IAdjustment objAdjustment = CompList.GetByID(m_OBJ_Adjustment) as IAdjustment;
                    if (objAdjustment != null)
                    {
                        objAdjustment.Reason.Code = Converter.CastToString(stReason.SelectedRows[0].Cells.GetByInternalColumnID("Code").Value);
                        // Only the code comes from the grid; the Description shown next comes from
                        // this load.
                        result += objAdjustment.Reason.LoadByKey();
                        if (result.IsSuccess)
                        {
                            result += SetControlValueContaining(REASON_DESC_EDITBOX, objAdjustment.Reason.Description);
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
        /// Same as the reason popup, but the search window gets the localized
        /// ApprovalPriorityPopupTitle as its title.
        /// </summary>
        public Result OnClickPriorityPopup()
        {
            Result result = Result.Success;

            result += OpenGenericSearchWindow(new EventDelegate(OnClosePriorityPopup), true, true, LoadLocalString("ApprovalPriorityPopupTitle"));

            return result;
        }

        /// <summary>
        /// Mirrors OnCloseReasonPopup for the priority. The selected Code is set on the
        /// adjustment's own Priority, the priority is loaded by key, and its description is shown
        /// only after a successful load.
        /// </summary>
        public Result OnClosePriorityPopup(params object[] p_oParams)
        {
            Result result = Result.Success;

            if (p_oParams != null && p_oParams.Length > 0)
            {
                GridState stPriority = p_oParams[0] as GridState;
                if (stPriority != null && stPriority.SelectedRows.Count > 0)
                {
                    IAdjustment objAdjustment = CompList.GetByID(m_OBJ_Adjustment) as IAdjustment;
                    if (objAdjustment != null)
                    {
                        objAdjustment.Priority.Code = Converter.CastToString(stPriority.SelectedRows[0].Cells.GetByInternalColumnID("Code").Value);
                        result += objAdjustment.Priority.LoadByKey();
                        if (result.IsSuccess)
                        {
                            result += SetControlValueContaining(PRIORITY_DESCRIPTION_EDITBOX, objAdjustment.Priority.Description);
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

        #endregion

        /// <summary>
        /// Shows a localized message in a message box. When the string table is missing, the lookup
        /// fails or the string is empty, nothing is shown and the lookup result is returned.
        /// </summary>
        private Result DisplayMessage(string sMsgID)
        {
            Result result = Result.Success;
            string strDisplayMessage = null;

            if (ServerApplication.Strings != null)
            {
                result += ServerApplication.Strings.LoadLocalString(ref strDisplayMessage, this, sMsgID);
            }

            if (result.IsSuccess && strDisplayMessage != null && strDisplayMessage.Length > 0)
            {
                result += OpenMessageBox( strDisplayMessage);
            }

            return result;
        }



        #endregion

        /// <summary>
        /// Builds the starting state of the page. It loads the account saved by InitView, then
        /// stamps the adjustment with the current time, copies the account into it, records the
        /// signed-in user's employee as adjuster and shows that name. A failed account load stops
        /// before the adjustment is touched.
        /// </summary>
        private Result SetControlsOnLoad()
        {
            Result result = Result.Success; 
            
            // The key InitView saved in state before opening the modal; without that call there is
            // nothing meaningful to read here.
            int accountKey = Converter.CastToInt(GetStateValue(m_STATE_AccountKey));
            IAccount objAccount = (IAccount)NewComponent(m_MON_Account, CurrentUser);
            if (objAccount != null)
            {
                objAccount.AccountKey = accountKey;
                result += objAccount.LoadByKey();
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AccountNullSetControlsOnLoad"));
            }
            if (result.IsSuccess)
            {
                IAdjustment objAdjustment = (IAdjustment)CompList.GetByID(m_OBJ_Adjustment);
                if (objAdjustment != null)
                {
                    objAdjustment.AdjustmentDateTime = DateTime.Now;
                    // The adjuster is set only after the account copy succeeds, so a failed copy
                    // leaves AdjustedBy and the name box untouched.
                    result += objAdjustment.Account.CopyFrom(objAccount);


                    if (result.IsSuccess)
                    {
                        objAdjustment.AdjustedBy.EmployeeID = CurrentUser.Employee.EmployeeID;

                        result += SetControlValue(GetDecoratedName("ebAdjustedByName"),
                            CurrentUser.Employee.Name);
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
        /// Loads the localized message, then queues two page commands in order: focus the control,
        /// then attach the message to it. If the string lookup fails, neither command is queued; if
        /// focusing fails, the message is not attached.
        /// </summary>
        private Result SetLocalValidationMessage(string sControlID, string sMessageID)
        {
            Result result = Result.Success;

            string sMsg = NullDefault.StringDefault;

            result += ServerApplication.Strings.LoadLocalString(ref sMsg, this, sMessageID);

            if (result.IsSuccess)
            {
                result += Page.AddCommand(new CmdSetFocus(sControlID));
            }

            if (result.IsSuccess)
            {
                result += Page.AddCommand(new CmdSetValidationMsg(sControlID, sMsg));
            }

            return result;
        }

        /// <summary>
        /// Stores a setup key on the shared adjustment. Both the popup selection and the typed-code
        /// lookup call it, and OnAdjustmentTypeChange calls it with the default int to clear the
        /// key.
        /// </summary>
        private Result SetLineItemSetupKey(int iLineItemSetupKey)
        {
            Result result = Result.Success;

            IAdjustment objAdjustment = (IAdjustment)CompList.GetByID(m_OBJ_Adjustment);
            if (objAdjustment != null)
            {
                objAdjustment.AdjustmentTypeSetup.LineItemSetupKey = iLineItemSetupKey;
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("AdjustmentNullOnAdjustmentTypePopupClose"));
            }

            return result;
        }

        /// <summary>
        /// Looks up the adjustment's bill type code among the ACTIVE bill types and copies the
        /// first match into the adjustment's bill type, which brings its key along. No match still
        /// returns Success, with InvalidBillType on the bill type box and the flag left unset. An
        /// empty code skips the lookup and returns the flag's default.
        /// </summary>
        private Result ValidateBillType(IAdjustment p_objAdjustment,
                                                   out bool p_bIsBillTypeValid)
        {
            Result result = Result.Success;
            bool bIsBillTypeValid = NullDefault.BoolDefault;

            string sBillType = p_objAdjustment.BillType.BillType;

            if (sBillType.Length > 0)
            {
                IBillTypeCollection objBillCol = NewComponent(m_BILLTYPESMoniker, CurrentUser) as IBillTypeCollection;

                if (objBillCol != null)
                {
                    result += objBillCol.LoadBillTypes(p_objAdjustment.BillType.BillType, "ACTIVE");

                    if (result.IsSuccess)
                    {
                        // When several active bill types match the code, only the first returned
                        // is used.
                        if (objBillCol.Count > 0)
                        {
                            result += p_objAdjustment.BillType.CopyFrom(objBillCol[0] as IBillType);
                           
                            bIsBillTypeValid = true;
                        }
                        else
                        {
                            result += SetLocalValidationMessage(m_BILLTYPEEditBox, "InvalidBillType");
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, LoadLocalString("BillTypeNullValidateBillType"));
                }
            }

            p_bIsBillTypeValid = bIsBillTypeValid;
            return result;
        }

        /// <summary>
        /// Reloads the bill type by its key, then reports true as soon as one linked line item
        /// setup has the adjustment's chosen setup key. A failed load skips the scan and leaves the
        /// flag false. An exception during the scan becomes a FAILEDOperation error.
        /// </summary>
        private Result ValidateBillTypeLineItemSetupAssociation(IAdjustment p_objAdjustment,
                                                                           out bool p_bIsLineItemAssociated)
        {
            Result result = Result.Success;
            bool bIsLineItemSetupAssociated = false;
                       
            result += p_objAdjustment.BillType.LoadByKey();

            if (result.IsSuccess)
            {
                try
                {
                    foreach (IBillTypeLineItemSetup objBillTypeLineItemSetup in p_objAdjustment.BillType.BillTypeLineItemSetups)
                    {
                        if (objBillTypeLineItemSetup.LineItemSetup.LineItemSetupKey == p_objAdjustment.AdjustmentTypeSetup.LineItemSetupKey)
                        {
                            bIsLineItemSetupAssociated = true;
                            break;
                        }
                    }
                }
                catch
                {
                    result += new Result(this, ResultCodesApplet.FAILEDOperation,
                        ResultSeverity.Error, LoadLocalString("OperationFailedValidateBillTypeLineItemSetupAssociation"));
                }
            }

            p_bIsLineItemAssociated = bIsLineItemSetupAssociated;

            return result;
        }

        #region Internal Struct declaration
        /// <summary>
        /// Result codes attached to the errors this applet raises itself. ComponentIsNull marks a
        /// missing component and FAILEDOperation a caught exception during a setup scan. They are
        /// static fields, not constants.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long ComponentIsNull = 0;
            public static long NOTFOUNDControl = 1;
            public static long FAILEDOperation = 2;
        }
        #endregion
    }
}
