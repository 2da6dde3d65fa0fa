/*
 * Drives a billing popup where a reviewer steps through pending account or deposit adjustments and
 * approves or rejects each one. Each selection arrives as a prefixed key such as "D_42", which
 * GetAdjustmentApprovalDetails splits into a numeric key and an adjustment type. The type chooses
 * which of two components registered in SetDefaultValues is loaded, shown and acted on. The full
 * prefixed key is kept in applet state under ADJUSTMENT_APPROVAL_KEY, so it must be saved (by
 * InitView or the Next/Previous handlers) before InitialLoad, the approve/reject handlers or
 * GetComments can work. Screen updates are mostly queued as page commands rather than set on
 * server controls.
 */
using System;
using System.Data.SqlClient;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    //	<summary>
    //	Applet for Approving / Rejecting Pending Adjustments.
    //	</summary>
    public class ApproveRejectPendingAdjustmentsApprovalApplet : InfoViewerApplet
    {
        //Component monikers of components used in this applet.
        private const string ADJUSTMENT_APPROVAL_MONIKER = "Welririx.Billing.AdjustmentApproval";
        /// <summary>
        /// Both components are created up front because Next/Previous can move between account and
        /// deposit adjustments in the same window.
        /// </summary>
        private const string DEPOSIT_ADJUSTMENT_APPROVAL_MONIKER = "Welririx.Billing.DepositAdjustmentApproval";

        //Component IDs.
        private const string ADJUSTMENT_APPROVAL = "AdjustmentApproval";
        /// <summary>
        /// IDs used to register and later look up each component in CompList; also saved as the
        /// InfoViewer component name.
        /// </summary>
        private const string DEPOSIT_ADJUSTMENT_APPROVAL = "DepositAdjustmentApproval";

        //State values.
        private const string ADJUSTMENT_APPROVAL_KEY = "AdjustmentApprovalKey";

        /// <summary>
        /// Cleared in CleanUpStateSettings with the other state values.
        /// </summary>
        private const string STATE_SUBMISSION_COMMENTS_STATUS_BEFORE_CLICK = "SubmissionCommentsStatusBeforeClick";
        private const string STATE_COMMENTS_STATUS_BEFORE_CLICK = "CommentsStatusBeforeClick";
        /// <summary>
        /// Holds whether the comments box is editable; set false after an approve or reject and to
        /// the opposite of the button-disabled flag by the status checks.
        /// </summary>
        private const string STATE_COMMENTS_STATUS_ENABLED = "CommentsStatusEnabled";
        /// <summary>
        /// Last comments shown for the current item; the approve/reject handlers fall back to it
        /// when the comments control posts no value.
        /// </summary>
        private const string STATE_COMMENTS = "Comments";

        //Image URL.
        private const string IMG_SUBMISSION_COMMENTS = @"Billing\ApproveRejectResub\32x32_Submission.gif";
        private const string IMG_COMMENTS = @"Billing\ApproveRejectResub\32x32_Comments.gif";

        //Applet specific PageURL.
        private const string APPROVE_REJECT_INFOVIEWER_PAGE = "ApproveRejectPendingAdjustmentsApproval.aspx";

        //EditBox names.
        private const string ACCOUNT_EDITBOX = "ebAccount";
        /// <summary>
        /// Client control IDs of the read-only detail fields that CheckStatusForAccountAdjustment
        /// and CheckStatusForDepositAdjustment fill in.
        /// </summary>
        private const string ADJUSTMENT_TYPE_EDITBOX = "ebAdjustmentTypeCode";
        private const string ADJUSTMENT_TYPE_DESIGNATION_EDITBOX = "ebAdjustmentTypeDesignation";
        private const string ADJUSTMENT_TYPE_DESCRIPTION_EDITBOX = "ebAdjustmentTypeDescription";
        private const string REASON_EDITBOX = "ebAdjustmentReasonCode";
        private const string REASON_DESCRIPTION_EDITBOX = "ebAdjustmentReasonDescription";
        private const string PRIORITY_EDITBOX = "ebAdjustmentPriorityCode";
        private const string PRIORITY_DESCRIPTION_EDITBOX = "ebAdjustmentPriorityDescription";
        private const string AMOUNT_EDITBOX = "ebAmount";
        private const string SUBMITTED_BY_EDITBOX = "ebSubmittedBy";
        private const string SUBMISSION_DATE_EDITBOX = "ebSubmissionDate";
        private const string SUBMITTED_BY_NAME_EDITBOX = "ebSubmittedByName";

        /// <summary>
        /// Names of the left-pane comment controls that show the adjustment's own comments and the
        /// submitter's comments.
        /// </summary>
        private const string HTML_COMMENTS = "HTMLComments";
        private const string HTML_ADJUSTMENT_COMMENTS = "HTMLAdjustmentComments";

        //Fixed values.
        private const int WIDTH = 645;
        /// <summary>
        /// Pixel width and height passed to OpenWindow when InitView opens the popup.
        /// </summary>
        private const int HEIGHT = 705;

        //	<summary>
        //	Constructor.
        //	</summary>
        public ApproveRejectPendingAdjustmentsApprovalApplet()
        {
        }

        //	<summary>
        //	Used to set the PageURL for the Applet.
        //	</summary>
        protected override string PageUrl
        {
            // Joins the base PagePath with this applet's page, so a PagePath of "/Billing" gives
            // "/Billing/ApproveRejectPendingAdjustmentsApproval.aspx".
            get
            {
                return PagePath + "/" + APPROVE_REJECT_INFOVIEWER_PAGE;
            }
        }

        //	<summary>
        //	Used to add the components relating to the applet to the componentList.
        //	</summary>
        protected override Result SetDefaultValues()
        {
            // Runs the base setup first and only registers this applet's components if that
            // succeeded.
            Result Result = Result.Success;

            Result += base.SetDefaultValues();

            if (Result.IsSuccess)
            {
                // A null component is not added and raises no error here; later methods that look
                // it up in CompList report NULLComponent instead.
                IAdjustmentApproval adjustmentApproval = (IAdjustmentApproval)NewComponent(ADJUSTMENT_APPROVAL_MONIKER, CurrentUser);

                if (adjustmentApproval != null)
                    CompList.Add(adjustmentApproval, ADJUSTMENT_APPROVAL);

                IDepositAdjustmentApproval depositAdjustmentApproval = (IDepositAdjustmentApproval)NewComponent(DEPOSIT_ADJUSTMENT_APPROVAL_MONIKER, CurrentUser);

                if (depositAdjustmentApproval != null)
                    CompList.Add(depositAdjustmentApproval, DEPOSIT_ADJUSTMENT_APPROVAL);
            }

            return Result;
        }

        //	<summary>
        //	Clears the State values upon teardown of Applet.  
        //	</summary>
        protected override void CleanUpStateSettings()
        {
            // Base cleanup runs first, then each state value this applet saves is removed, so a
            // reopened popup does not pick up the previous item's key or comments.
            base.CleanUpStateSettings();

            ClearStateValue(ADJUSTMENT_APPROVAL_KEY);
            ClearStateValue(STATE_SUBMISSION_COMMENTS_STATUS_BEFORE_CLICK);
            ClearStateValue(STATE_COMMENTS_STATUS_BEFORE_CLICK);
            ClearStateValue(STATE_COMMENTS_STATUS_ENABLED);
            ClearStateValue(STATE_COMMENTS);
        }

        //	<summary>
        //	Initializes the Applet.  
        //	</summary>
        //	<param name="p_sAdjustmentApprovalKey">Adjustment approval key.</param>
        //	<param name="p_sGridID">Grid ID.</param>
        //	<returns>Result based on the success of the method.</returns>
        public Result InitView(string p_sAdjustmentApprovalKey, string p_sGridID)
        {
            // Entry point used to open the popup for one selected row; p_sAdjustmentApprovalKey is
            // the prefixed key such as "A_17" or "D_42".
            Result Result = Result.Success;

            int adjustmentApprovalKey = NullDefault.IntDefault;
            AdjustmentType type = AdjustmentType.AccountAdjustment;

            // A malformed key fails here, and then neither the InfoViewer state is set nor the
            // window opened.
            Result += GetAdjustmentApprovalDetails(p_sAdjustmentApprovalKey, out adjustmentApprovalKey, out type);
            if (Result.IsSuccess)
            {
                // Saves the navigation state (initial value, grid name, zoom column, component
                // name) for the chosen type.
                InitInfoViewer(p_sAdjustmentApprovalKey, type, p_sGridID);
            }
            if (Result.IsSuccess)
            {
                // The key is saved even if OpenWindow added a failure to Result, because the save
                // sits in the same block after the call.
                Result += base.OpenWindow(PageUrl, WIDTH, HEIGHT);
                SaveStateValue(ADJUSTMENT_APPROVAL_KEY, p_sAdjustmentApprovalKey);
            }
            return Result;
        }

        //	<summary>
        //	Sets up the component on the first load of the applet.
        //	</summary>
        //	<returns>Result based on the success of the method.</returns>
        protected override Result InitialLoad()
        {
            // Runs on the popup's first load and rebuilds the screen from the key saved by
            // InitView.
            Result Result = Result.Success;

            Result += base.InitialLoad();
            if (Result.IsSuccess)
            {
                // Without the saved key there is nothing to load, so an error result is added
                // instead.
                object adjustmentApprovalKey = GetStateValue(ADJUSTMENT_APPROVAL_KEY);
                if (adjustmentApprovalKey != null)
                {
                    int key = NullDefault.IntDefault;
                    AdjustmentType type = AdjustmentType.AccountAdjustment;
                    // Parses the key again to find which component to load; "D_42" loads deposit
                    // approval 42, anything else with a valid number loads an account approval.
                    Result += GetAdjustmentApprovalDetails(Converter.CastToString(adjustmentApprovalKey), out key, out type);

                    if (Result.IsSuccess)
                    {
                        // Loading must come before the status check, because the check reads
                        // fields from the loaded component.
                        if (type == AdjustmentType.DepositAdjustment)
                        {
                            Result += LoadDepositAdjustment(key);
                            if (Result.IsSuccess)
                            {
                                Result += CheckStatusForDepositAdjustment();
                            }
                        }
                        else
                        {
                            // Any key whose prefix is not "D" is treated as an account adjustment.
                            Result += LoadAccountAdjustment(key);
                            if (Result.IsSuccess)
                            {
                                Result += CheckStatusForAccountAdjustment();
                            }
                        }
                    }
                }
                else
                {
                    Result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "State values could not be retrieved in InitialLoad().");
                }
            }
            // Update the Information fields in Left Pane with right values at Initial Load
            if (Result.IsSuccess)
            {
                // Comments are read only after loading, since GetComments takes them from the
                // loaded component.
                string adjustmentComments;
                string submissionComments;

                Result += GetComments(out adjustmentComments, out submissionComments);

                HTMLComments htmlAdjustmentComments = FindControl(HTML_ADJUSTMENT_COMMENTS) as HTMLComments;
                HTMLComments htmlComments = FindControl(HTML_COMMENTS) as HTMLComments;

                // If both left-pane controls exist on the server side their Text is set directly;
                // otherwise client commands update them by decorated name.
                if (htmlComments != null && htmlAdjustmentComments != null)
                {
                    htmlAdjustmentComments.Text = adjustmentComments;
                    htmlComments.Text = submissionComments;
                }
                else
                {
                    Result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName(HTML_ADJUSTMENT_COMMENTS), adjustmentComments));
                    Result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName(HTML_COMMENTS), submissionComments));
                }
            }
            return Result;
        }

        //	<summary>
        //	Event triggered when Next button is clicked in the infoviewer.
        //	</summary>
        //	<param name="p_val">The selected key in the infoviewer.</param>
        //	<param name="p_bwindowClosed">Flag to indicate if window will be closed.</param>
        //	<returns>Result based on the success of the method.</returns>
        public override Result InfoNextButtonClicked(object p_val, bool p_bwindowClosed)
        {
            // Handles the InfoViewer's Next button; p_val is the prefixed key of the item being
            // moved to.
            Result Result = Result.Success;
            // A null value or the default string skips all type handling and passes straight to
            // the base handler.
            if (p_val != null && !p_val.Equals(NullDefault.StringDefault))
            {
                int key = NullDefault.IntDefault;
                AdjustmentType type = AdjustmentType.AccountAdjustment;
                // The type must be known before navigation, because the component name in state
                // has to match the item being shown.
                Result += GetAdjustmentApprovalDetails(Converter.CastToString(p_val), out key, out type);

                if (Result.IsSuccess)
                {
                    // Sets the component name and stores the full prefixed key before the base
                    // call, so later handlers read the new item's key and type.
                    InitInfoViewerComponentName(type);
                    SaveStateValue(ADJUSTMENT_APPROVAL_KEY, p_val);
                    // The base handler receives only the numeric part, so "D_42" is passed on as
                    // "42".
                    Result += base.InfoNextButtonClicked(Converter.CastToString(key), p_bwindowClosed);
                }
                if (Result.IsSuccess)
                {
                    // After the base navigation, the status check fills the detail fields and sets
                    // the button and comment state for the new item.
                    if (type == AdjustmentType.DepositAdjustment)
                    {
                        Result += CheckStatusForDepositAdjustment();
                    }
                    else
                    {
                        Result += CheckStatusForAccountAdjustment();
                    }
                }
                if (Result.IsSuccess)
                {
                    // Refreshes the left-pane comments for the item just navigated to.
                    string adjustmentComments;
                    string submissionComments;

                    Result += GetComments(out adjustmentComments, out submissionComments);

                    // Update the Information fields in Left Pane with right values here
                    HTMLComments htmlAdjustmentComments = FindControl(HTML_ADJUSTMENT_COMMENTS) as HTMLComments;
                    HTMLComments htmlComments = FindControl(HTML_COMMENTS) as HTMLComments;

                    if (htmlComments != null && htmlAdjustmentComments != null)
                    {
                        htmlAdjustmentComments.Text = adjustmentComments;
                        htmlComments.Text = submissionComments;
                    }
                    else
                    {
                        Result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName(HTML_ADJUSTMENT_COMMENTS), adjustmentComments));
                        Result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName(HTML_COMMENTS), submissionComments));
                    }
                }

                // Set in every non-empty case, even when an earlier step failed.
                PerformToWindow = true;
            }
            else
            {
                Result += base.InfoNextButtonClicked(p_val, p_bwindowClosed);
            }
            return Result;
        }

        //	<summary>
        //	Event triggered when Previous button is clicked in the infoviewer.
        //	</summary>
        //	<param name="p_val">The selected key in the infoviewer.</param>
        //	<param name="p_bwindowClosed">Flag to indicate if window will be closed.</param>
        //	<returns>Result based on the success of the method.</returns>
        public override Result InfoPreviousButtonClicked(object p_val, bool p_bwindowClosed)
        {
            // Handles the InfoViewer's Previous button in the same order as InfoNextButtonClicked:
            // parse, set component name, save key, navigate, check status, refresh comments.
            Result Result = Result.Success;
            // A null value or the default string is passed to the base handler unchanged.
            if (p_val != null && !p_val.Equals(NullDefault.StringDefault))
            {
                int key = NullDefault.IntDefault;
                AdjustmentType type = AdjustmentType.AccountAdjustment;
                Result += GetAdjustmentApprovalDetails(Converter.CastToString(p_val), out key, out type);

                if (Result.IsSuccess)
                {
                    InitInfoViewerComponentName(type);
                    SaveStateValue(ADJUSTMENT_APPROVAL_KEY, p_val);
                    // As with Next, only the numeric part of the key goes to the base handler.
                    Result += base.InfoPreviousButtonClicked(Converter.CastToString(key), p_bwindowClosed);
                }
                if (Result.IsSuccess)
                {
                    if (type == AdjustmentType.DepositAdjustment)
                    {
                        Result += CheckStatusForDepositAdjustment();
                    }
                    else
                    {
                        Result += CheckStatusForAccountAdjustment();
                    }
                }
                if (Result.IsSuccess)
                {
                    string adjustmentComments;
                    string submissionComments;

                    Result += GetComments(out adjustmentComments, out submissionComments);

                    // Update the Information fields in Left Pane with right values here
                    HTMLComments htmlAdjustmentComments = FindControl(HTML_ADJUSTMENT_COMMENTS) as HTMLComments;
                    HTMLComments htmlComments = FindControl(HTML_COMMENTS) as HTMLComments;

                    if (htmlComments != null && htmlAdjustmentComments != null)
                    {
                        htmlAdjustmentComments.Text = adjustmentComments;
                        htmlComments.Text = submissionComments;
                    }
                    else
                    {
                        Result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName(HTML_ADJUSTMENT_COMMENTS), adjustmentComments));
                        Result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName(HTML_COMMENTS), submissionComments));
                    }
                }
                // Set in every non-empty case, matching the Next handler.
                PerformToWindow = true;
            }
            else
            {
                Result += base.InfoPreviousButtonClicked(p_val, p_bwindowClosed);
            }
            return Result;
        }

        //	<summary>
        //	Clears the Comments field.  
        //	</summary>
        //	<returns>Result based on the success of the method.</returns>
        public override Result DefaultClearRule()
        {
            // Resets the saved comments first so that an approve/reject posting no comments value
            // falls back to an empty default rather than the old text.
            Result Result = Result.Success;

            SaveStateValue(STATE_COMMENTS, NullDefault.StringDefault);
            Result += UpdatesCommentsField(NullDefault.StringDefault);

            return Result;
        }

        //	<summary>
        //  Approve postback handler
        //  Saves the approval comments.
        //  Approves the adjustment.
        //	</summary>
        //	<returns>Result based on the success of the method.</returns>
        public Result OnClickApproveToReviewPendingAdjustment()
        {
            // Approve handler: gathers the comments, routes the approval to the component for the
            // saved item's type, then locks the screen.
            Result Result = Result.Success;

            // Stays at the default string when neither the control nor state holds a value.
            String sApprovalRejectionComments = NullDefault.StringDefault;

            // If user has modified the text of the comments field on the applet then take this text
            // else set the text as the default text in the comments field.
            if (GetControlValueContaining("HTMLApprovalRejectionComments") != null)
            {
                // The posted control value takes priority over the comments saved in state.
                sApprovalRejectionComments = Converter.CastToString(GetControlValueContaining("HTMLApprovalRejectionComments"));
            }
            else
            {
                object oSavedComments = GetStateValue(STATE_COMMENTS);
                if (oSavedComments != null)
                {
                    sApprovalRejectionComments = Converter.CastToString(oSavedComments);
                }
            }

            // The prefixed key saved by InitView or Next/Previous tells which item and which
            // component to act on.
            object adjustmentApprovalKey = GetStateValue(ADJUSTMENT_APPROVAL_KEY);
            if (adjustmentApprovalKey != null)
            {
                int key = NullDefault.IntDefault;
                AdjustmentType type = AdjustmentType.AccountAdjustment;
                Result += GetAdjustmentApprovalDetails(Converter.CastToString(adjustmentApprovalKey), out key, out type);

                if (Result.IsSuccess)
                {
                    // "D_" keys go to the deposit component; every other valid key goes to the
                    // account component.
                    if (type == AdjustmentType.DepositAdjustment)
                    {
                        Result += ApproveRejectDepositAdjustment(ApprovalStatus.Approved, sApprovalRejectionComments);
                    }
                    else
                    {
                        Result += ApproveRejectAccountAdjustment(ApprovalStatus.Approved, sApprovalRejectionComments);
                    }
                }
            }
            else
            {
                // Without a saved key nothing is approved and the buttons stay as they were.
                Result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                                "Could not retrieve the state values in  OnClickApproveToReviewPendingAdjustment().");
            }
            // The buttons, the comments box and the page state are changed only when the approval
            // succeeded.
            if (Result.IsSuccess)
            {
                // Disabling the buttons right after a successful approval keeps a second click
                // from submitting the same item again.
                Result += DisableApproveRejectButtons(true);
                SaveStateValue(STATE_COMMENTS_STATUS_ENABLED, false);

                if (Result.IsSuccess)
                {
                    // Queued last, and only if the button commands were queued without error.
                    Result += Page.AddCommand(new CmdSetPageState(true));
                }
            }
            return Result;
        }

        //	<summary>
        //  Reject postback handler
        //  Saves the rejection reasons.
        //  Rejects the adjustment.
        //	</summary>
        //	<returns>Result based on the success of the method.</returns>
        public Result OnClickRejectToReviewPendingAdjustment()
        {
            // Reject handler: same flow as the approve handler, with ApprovalStatus.Rejected
            // passed to the component.
            Result Result = Result.Success;

            String sApprovalRejectionComments = NullDefault.StringDefault;
            // If user has modified the text of the comments field on the applet then take this text
            // else set the text as the default text in the comments field.
            if (GetControlValueContaining("HTMLApprovalRejectionComments") != null)
            {
                // Posted control text wins over the comments saved in state, which in turn win
                // over the default string.
                sApprovalRejectionComments = Converter.CastToString(GetControlValueContaining("HTMLApprovalRejectionComments"));
            }
            else
            {
                object oSavedComments = GetStateValue(STATE_COMMENTS);
                if (oSavedComments != null)
                {
                    sApprovalRejectionComments = Converter.CastToString(oSavedComments);
                }
            }

            object adjustmentApprovalKey = GetStateValue(ADJUSTMENT_APPROVAL_KEY);
            if (adjustmentApprovalKey != null)
            {
                int key = NullDefault.IntDefault;
                AdjustmentType type = AdjustmentType.AccountAdjustment;
                // Recovers the numeric key and type from the saved prefixed key.
                Result += GetAdjustmentApprovalDetails(Converter.CastToString(adjustmentApprovalKey), out key, out type);

                if (Result.IsSuccess)
                {
                    if (type == AdjustmentType.DepositAdjustment)
                    {
                        Result += ApproveRejectDepositAdjustment(ApprovalStatus.Rejected, sApprovalRejectionComments);
                    }
                    else
                    {
                        Result += ApproveRejectAccountAdjustment(ApprovalStatus.Rejected, sApprovalRejectionComments);
                    }
                }
            }
            else
            {
                Result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                                "Could not retrieve the state values in  OnClickRejectToReviewPendingAdjustment().");
            }
            if (Result.IsSuccess)
            {
                // Here the state flag is saved before the buttons are disabled; the approve
                // handler uses the opposite order.
                SaveStateValue(STATE_COMMENTS_STATUS_ENABLED, false);
                Result += DisableApproveRejectButtons(true);
                if (Result.IsSuccess)
                {

                    Result += Page.AddCommand(new CmdSetPageState(true));
                }
            }
            return Result;
        }

        //	<summary>
        //	Approves / rejects the adjustment.
        //	</summary>
        //	<param name="p_eStatus">Approval status (Approve / Reject).</param>
        //	<param name="p_sApprovalRejectionComments">Approval/Rejection Comments.</param>
        //	<returns>Result based on the success of the method.</returns>
        private Result ApproveRejectAccountAdjustment(ApprovalStatus p_eStatus, string p_sApprovalRejectionComments)
        {
            // Reloads the adjustment first so the status check sees its stored value rather than
            // what was loaded when the page opened.
            Result result = Result.Success;

            IAdjustmentApproval adjustmentApproval = (IAdjustmentApproval)CompList.GetByID(ADJUSTMENT_APPROVAL);
            if (adjustmentApproval != null)
            {
                result = adjustmentApproval.Adjustment.Load();
                if (result.IsSuccess)
                {
                    // An adjustment that is already approved or rejected replaces the result with
                    // an "AlreadyApproved" notification instead of being processed again.
                    if (adjustmentApproval.Adjustment.Status == ApprovalStatus.Approved
                            || adjustmentApproval.Adjustment.Status == ApprovalStatus.Rejected)
                    {
                        result = new Result(0, ResultSeverity.Notification,
                            ServerApplication.Strings.LoadLocalString("AlreadyApproved", this));
                    }
                }
                // Approve or reject runs only if the reload succeeded and the status check left
                // the result successful.
                if (result.IsSuccess)
                {
                    if (p_eStatus == ApprovalStatus.Approved)
                    {
                        if (result.IsSuccess)
                        {
                            // Comments are set on the component before the call so they are saved
                            // with the approval.
                            adjustmentApproval.ApprovalComments.Text = p_sApprovalRejectionComments;
                            result += adjustmentApproval.ApprovePendingAdjustment();
                        }

                    }
                    else
                    {
                        // Any status other than Approved is handled as a rejection, with the
                        // comments stored as rejection comments.
                        adjustmentApproval.RejectionComments.Text = p_sApprovalRejectionComments;
                        result += adjustmentApproval.RejectPendingAdjustment();
                    }

                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                            "AdjustmentApproval component is null in ApproveRejectAccountAdjustment().");
            }
            return result;
        }

        //	<summary>
        //	Checks the status of the Adjustment Approval.
        //	</summary>
        //	<returns>Result based on the success of the method.</returns>
        private Result CheckStatusForAccountAdjustment()
        {
            // Fills the detail fields for the loaded account adjustment and sets buttons, comments
            // box and state to match its approval status.
            Result result = Result.Success;

            IAdjustmentApproval adjustmentApproval = (IAdjustmentApproval)CompList.GetByID(ADJUSTMENT_APPROVAL);
            if (adjustmentApproval != null)
            {
                result += Page.AddCommand(new CmdSetControlValue(ACCOUNT_EDITBOX, adjustmentApproval.Adjustment.Account.Number));
                result += Page.AddCommand(new CmdSetControlValue(ADJUSTMENT_TYPE_EDITBOX, adjustmentApproval.Adjustment.AdjustmentTypeSetup.Code));
                result += Page.AddCommand(new CmdSetControlValue(REASON_EDITBOX, adjustmentApproval.Adjustment.Reason.Code));
                result += Page.AddCommand(new CmdSetControlValue(PRIORITY_EDITBOX, adjustmentApproval.Adjustment.Priority.Code));
                // The amount is formatted with the "c" currency format of the current culture, for
                // example 12.5 may show as "$12.50".
                result += Page.AddCommand(new CmdSetControlValue(AMOUNT_EDITBOX, adjustmentApproval.Adjustment.Amount.ToString("c")));
                result += Page.AddCommand(new CmdSetControlValue(SUBMITTED_BY_EDITBOX, adjustmentApproval.SubmittedBy.EmployeeID));
                result += Page.AddCommand(new CmdSetControlValue(SUBMITTED_BY_NAME_EDITBOX, adjustmentApproval.SubmittedBy.Name));
                // The submission date is bound to a component property rather than sent as a
                // value.
                result += SetControlAttribute(SUBMISSION_DATE_EDITBOX, "Bind", "AdjustmentApproval.SubmissionDateTime");
                result += Page.AddCommand(new CmdSetControlValue(ADJUSTMENT_TYPE_DESIGNATION_EDITBOX, adjustmentApproval.Adjustment.AdjustmentTypeSetup.Designation));
                result += Page.AddCommand(new CmdSetControlValue(ADJUSTMENT_TYPE_DESCRIPTION_EDITBOX, adjustmentApproval.Adjustment.AdjustmentTypeSetup.Description));
                result += Page.AddCommand(new CmdSetControlValue(REASON_DESCRIPTION_EDITBOX, adjustmentApproval.Adjustment.Reason.Description));
                result += Page.AddCommand(new CmdSetControlValue(PRIORITY_DESCRIPTION_EDITBOX, adjustmentApproval.Adjustment.Priority.Description));

                // Defaults mean a pending item has enabled buttons and an empty comments box.
                bool buttonDisabled = false;
                string comments = NullDefault.StringDefault;

                // An approved approval shows its approval comments; a rejected adjustment shows
                // its rejection comments; both lock the buttons.
                if (adjustmentApproval.Status == ApprovalStatus.Approved)
                {
                    buttonDisabled = true;
                    comments = adjustmentApproval.ApprovalComments.Text;
                }
                else if (adjustmentApproval.Adjustment.Status == ApprovalStatus.Rejected)
                {
                    buttonDisabled = true;
                    comments = adjustmentApproval.RejectionComments.Text;
                }

                // Always called, so navigating from a finished item to a pending one enables the
                // buttons again.
                result += DisableApproveRejectButtons(buttonDisabled);
                result += UpdatesCommentsField(comments);
                // Saves the editable flag as the opposite of the disabled flag, and saves the
                // shown comments as the fallback for approve/reject.
                SaveStateValue(STATE_COMMENTS_STATUS_ENABLED, !buttonDisabled);
                SaveStateValue(STATE_COMMENTS, comments);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                            "AdjustmentApproval component is null in CheckStatusForAdjustment().");
            }
            return result;
        }

        //	<summary>
        //	Loads Account Adjustment info.
        //	</summary>
        //	<param name="p_iAdjustmentApprovalKey">Adjustment Approval key.</param>
        //	<returns>Result based on the success of the method.</returns>
        public Result LoadAccountAdjustment(int p_iAdjustmentApprovalKey)
        {
            // Sets the key on the component and then loads it; the order matters because LoadByKey
            // reads that key.
            Result result = Result.Success;

            IAdjustmentApproval adjustmentApproval = (IAdjustmentApproval)CompList.GetByID(ADJUSTMENT_APPROVAL);
            if (adjustmentApproval != null)
            {
                adjustmentApproval.AdjustmentApprovalKey = p_iAdjustmentApprovalKey;
                result += adjustmentApproval.LoadByKey();
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                        "AdjustmentApproval component is null in LoadAccountAdjustment().");
            }
            return result;
        }

        //	<summary>
        //	Approves / rejects the adjustment.
        //	</summary>
        //	<param name="p_eStatus">Approval status (Approve / Reject).</param>
        //	<param name="p_sApprovalRejectionComments">Approval/Rejection Comments.</param>
        //	<returns>Result based on the success of the method.</returns>
        private Result ApproveRejectDepositAdjustment(ApprovalStatus p_eStatus, string p_sApprovalRejectionComments)
        {
            // Deposit version of ApproveRejectAccountAdjustment, using the deposit component's own
            // approve and reject calls.
            Result result = Result.Success;

            IDepositAdjustmentApproval depositAdjustmentApproval = (IDepositAdjustmentApproval)CompList.GetByID(DEPOSIT_ADJUSTMENT_APPROVAL);
            if (depositAdjustmentApproval != null)
            {
                // Reloads the deposit adjustment so its current status is checked.
                result = depositAdjustmentApproval.DepositAdjustment.Load();
                // The status is checked whether or not the reload succeeded; an approved or
                // rejected status replaces the result with the "AlreadyApproved" notification.
                if (depositAdjustmentApproval.DepositAdjustment.Status == ApprovalStatus.Approved
                    || depositAdjustmentApproval.DepositAdjustment.Status == ApprovalStatus.Rejected)
                {
                    result = new Result(0, ResultSeverity.Notification,
                        ServerApplication.Strings.LoadLocalString("AlreadyApproved", this));
                }
                if (result.IsSuccess)
                {
                    // Any status other than Approved is sent as a rejection.
                    if (p_eStatus == ApprovalStatus.Approved)
                    {
                        depositAdjustmentApproval.ApprovalComments.Text = p_sApprovalRejectionComments;
                        result += depositAdjustmentApproval.ApprovePendingDepositAdjustment();
                    }
                    else
                    {
                        depositAdjustmentApproval.RejectionComments.Text = p_sApprovalRejectionComments;
                        result += depositAdjustmentApproval.RejectPendingDepositAdjustment();
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                            "DepositAdjustmentApproval component is null in ApproveRejectDepositAdjustment().");
            }
            return result;
        }

        //	<summary>
        //	Checks the status of the Deposit Adjustment Approval.
        //	</summary>
        //	<returns>Result based on the success of the method.</returns>
        private Result CheckStatusForDepositAdjustment()
        {
            // Deposit version of CheckStatusForAccountAdjustment, filling the same fields from the
            // deposit component.
            Result result = Result.Success;

            IDepositAdjustmentApproval depositAdjustmentApproval = (IDepositAdjustmentApproval)CompList.GetByID(DEPOSIT_ADJUSTMENT_APPROVAL);
            if (depositAdjustmentApproval != null)
            {
                result += Page.AddCommand(new CmdSetControlValue(ACCOUNT_EDITBOX, depositAdjustmentApproval.DepositAdjustment.Account.Number));
                result += Page.AddCommand(new CmdSetControlValue(ADJUSTMENT_TYPE_EDITBOX, depositAdjustmentApproval.DepositAdjustment.AdjustmentTypeSetup.Code));
                result += Page.AddCommand(new CmdSetControlValue(REASON_EDITBOX, depositAdjustmentApproval.DepositAdjustment.Reason.Code));
                result += Page.AddCommand(new CmdSetControlValue(PRIORITY_EDITBOX, depositAdjustmentApproval.DepositAdjustment.Priority.Code));
                // Currency-formatted with "c", as in the account version.
                result += Page.AddCommand(new CmdSetControlValue(AMOUNT_EDITBOX, depositAdjustmentApproval.DepositAdjustment.Amount.ToString("c")));
                result += Page.AddCommand(new CmdSetControlValue(SUBMITTED_BY_EDITBOX, depositAdjustmentApproval.SubmittedBy.EmployeeID));
                result += Page.AddCommand(new CmdSetControlValue(SUBMITTED_BY_NAME_EDITBOX, depositAdjustmentApproval.SubmittedBy.Name));
                // Binds the submission date to the deposit component's property.
                result += SetControlAttribute(SUBMISSION_DATE_EDITBOX, "Bind", "DepositAdjustmentApproval.SubmissionDateTime");
                result += Page.AddCommand(new CmdSetControlValue(ADJUSTMENT_TYPE_DESIGNATION_EDITBOX, depositAdjustmentApproval.DepositAdjustment.AdjustmentTypeSetup.Designation));
                result += Page.AddCommand(new CmdSetControlValue(ADJUSTMENT_TYPE_DESCRIPTION_EDITBOX, depositAdjustmentApproval.DepositAdjustment.AdjustmentTypeSetup.Description));
                result += Page.AddCommand(new CmdSetControlValue(REASON_DESCRIPTION_EDITBOX, depositAdjustmentApproval.DepositAdjustment.Reason.Description));
                result += Page.AddCommand(new CmdSetControlValue(PRIORITY_DESCRIPTION_EDITBOX, depositAdjustmentApproval.DepositAdjustment.Priority.Description));

                bool buttonDisabled = false;
                string comments = NullDefault.StringDefault;

                // Approved approval status or rejected adjustment status locks the buttons and
                // shows the matching comments; otherwise they stay enabled with empty comments.
                if (depositAdjustmentApproval.Status == ApprovalStatus.Approved)
                {
                    buttonDisabled = true;
                    comments = depositAdjustmentApproval.ApprovalComments.Text;
                }
                else if (depositAdjustmentApproval.DepositAdjustment.Status == ApprovalStatus.Rejected)
                {
                    buttonDisabled = true;
                    comments = depositAdjustmentApproval.RejectionComments.Text;
                }

                result += DisableApproveRejectButtons(buttonDisabled);
                result += UpdatesCommentsField(comments);
                // Saves the editable flag and the shown comments, which the approve/reject
                // handlers use as their fallback.
                SaveStateValue(STATE_COMMENTS_STATUS_ENABLED, !buttonDisabled);
                SaveStateValue(STATE_COMMENTS, comments);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                            "DepositAdjustmentApproval component is null in CheckStatusForDepositAdjustment().");
            }
            return result;
        }

        //	<summary>
        //	Loads Deposit Adjustment info.
        //	</summary>
        //	<param name="p_iDepositAdjustmentApprovalKey">Deposit Adjustment Approval key.</param>
        //	<returns>Result based on the success of the method.</returns>
        public Result LoadDepositAdjustment(int p_iDepositAdjustmentApprovalKey)
        {
            // Sets the deposit key on the component before LoadByKey, which loads by that key.
            Result result = Result.Success;

            IDepositAdjustmentApproval depositAdjustmentApproval = (IDepositAdjustmentApproval)CompList.GetByID(DEPOSIT_ADJUSTMENT_APPROVAL);
            if (depositAdjustmentApproval != null)
            {
                depositAdjustmentApproval.DepositAdjustmentApprovalKey = p_iDepositAdjustmentApprovalKey;
                result += depositAdjustmentApproval.LoadByKey();
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                        "DepositAdjustmentApproval component is null in LoadDepositAdjustment().");
            }
            return result;
        }

        //	<summary>
        //	Initializes the InfoViewer.
        //	</summary>
        //	<param name="p_sKey">Adjustment Approval key.</param>
        //	<param name="p_eType">Adjustment type.</param>
        //	<param name="p_sGridId">Grid ID.</param>
        private void InitInfoViewer(string p_sKey, AdjustmentType p_eType, object p_sGridId)
        {
            // Saves the full prefixed key as the InfoViewer's starting value, together with the
            // matching component name.
            SaveStateValue("InfoViewerInitVal", p_sKey);
            InitInfoViewerComponentName(p_eType);

            // Get the lastZoomColumn/PrimaryColumn from the base grid
            if (VContext.ControlValues[p_sGridId] != null && VContext.ControlValues[p_sGridId] is GridState)
            {
                SaveStateValue("InfoViewerGridName", p_sGridId);
                GridState g = (VContext.ControlValues[p_sGridId] as GridState);
                // Uses the grid's last zoom column when set, else its primary column; for example
                // an empty LastZoomColumn with PrimaryColumn "Key" stores "Key".
                if (g.LastZoomColumn == null || g.LastZoomColumn == String.Empty)
                {
                    SaveStateValue("LastZoomColumn", g.PrimaryColumn);
                }
                else
                {
                    SaveStateValue("LastZoomColumn", g.LastZoomColumn);
                }
            }
            else
            {
                // Without grid state, both the starting value saved above and the zoom column are
                // reset to null.
                SaveStateValue("InfoViewerInitVal", null);
                SaveStateValue("LastZoomColumn", null);
            }
        }

        //	<summary>
        //	Initializes the component name.
        //	</summary>
        //	<param name="p_eType">Adjustment type.</param>
        private void InitInfoViewerComponentName(AdjustmentType p_eType)
        {
            // Stores the component ID, not its moniker, so the name matches the ID used in
            // CompList.
            if (p_eType == AdjustmentType.DepositAdjustment)
            {
                SaveStateValue("InfoViewerComponentName", DEPOSIT_ADJUSTMENT_APPROVAL);
            }
            else
            {
                SaveStateValue("InfoViewerComponentName", ADJUSTMENT_APPROVAL);
            }
        }

        //	<summary>
        //	Disables approve and reject buttons upon such action to disable an accidental batch to
        //  go through (if pressed twice).
        //	</summary>
        //	<param name="p_bDisable">Indicates whether buttons should be disabled or enabled.</param>
        //	<returns>Result based on the success of the method.</returns>
        private Result DisableApproveRejectButtons(bool p_bDisable)
        {
            // One flag drives all controls: true disables Approve, Reject and Clear and sets the
            // comments box's "enabled" attribute to false; false reverses all four.
            Result Result = Result.Success;

            Result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnApprove", p_bDisable));
            Result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnReject", p_bDisable));
            Result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnClear", p_bDisable));

            Result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("HTMLApprovalRejectionComments"), "enabled", !p_bDisable));

            return Result;

        }

        //	<summary>
        //	Gets the adjustment approval details.
        //	</summary>
        //	<param name="p_sAdjustmentApprovalKey">Adjustment Approval key.</param>
        //	<param name="p_iAdjustmentApprovalKey">Adjustment Approval key.</param>
        //	<param name="p_eType">Adjustment type.</param>
        //	<returns>Result based on the success of the method.</returns>
        private Result GetAdjustmentApprovalDetails(string p_sAdjustmentApprovalKey, out int p_iAdjustmentApprovalKey, out AdjustmentType p_eType)
        {
            // Parses keys of the form "prefix_number"; the outputs start at the int default and
            // AccountAdjustment so they hold defined values on every failure path.
            Result Result = Result.Success;

            p_iAdjustmentApprovalKey = NullDefault.IntDefault;
            p_eType = AdjustmentType.AccountAdjustment;

            try
            {
                // "D_42" splits to ["D", "42"], giving key 42 and DepositAdjustment; "A_17" gives
                // 17 and AccountAdjustment; extra parts such as in "D_42_7" are ignored.
                string[] approvalKey = p_sAdjustmentApprovalKey.Split('_');
                // A key with no underscore, such as "42", is rejected as invalid.
                if (approvalKey.Length > 1)
                {
                    p_iAdjustmentApprovalKey = Converter.CastToInt(approvalKey[1]);
                    // Only a first part equal to the string form of 'D' selects a deposit
                    // adjustment; any other prefix keeps the account default.
                    if (approvalKey[0].Equals(Converter.CastToString('D')))
                    {
                        p_eType = AdjustmentType.DepositAdjustment;
                    }
                }
                else
                {
                    Result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                            "Invalid AdjustmentApproval key in GetAdjustmentApprovalDetails().");
                }
            }
            catch
            {
                // Any exception during parsing, such as from a null key, becomes the same
                // invalid-key error.
                Result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                            "Invalid AdjustmentApproval key in GetAdjustmentApprovalDetails().");
            }
            return Result;
        }

        //	<summary>
        //	Gets the comments.
        //	</summary>
        //	<param name="adjustmentComments">Adjustment Comments.</param>
        //	<param name="submissionComments">Submission Comments.</param>
        //	<returns>Result based on the success of the method.</returns>
        private Result GetComments(out string adjustmentComments, out string submissionComments)
        {
            // Both outputs start as the default string, so callers get defined values even when an
            // error is returned.
            Result result = Result.Success;
            adjustmentComments = NullDefault.StringDefault;
            submissionComments = NullDefault.StringDefault;

            object adjustmentApprovalKey = GetStateValue(ADJUSTMENT_APPROVAL_KEY);
            if (adjustmentApprovalKey != null)
            {
                // Get and set in the same appropriate Comments and SubmissionComments
                int key = NullDefault.IntDefault;
                AdjustmentType type = AdjustmentType.AccountAdjustment;
                // If the key fails to parse, type keeps its AccountAdjustment default and the
                // account branch below runs, with the parse error already in result.
                result += GetAdjustmentApprovalDetails(Converter.CastToString(adjustmentApprovalKey), out key, out type);

                if (type == AdjustmentType.DepositAdjustment)
                {
                    IDepositAdjustmentApproval depositAdjustmentApproval = CompList.GetByID(DEPOSIT_ADJUSTMENT_APPROVAL) as IDepositAdjustmentApproval;
                    if (depositAdjustmentApproval != null)
                    {
                        // Takes the adjustment's own comments and the submitter's comments from
                        // the component loaded for the current item.
                        adjustmentComments = depositAdjustmentApproval.DepositAdjustment.Comments.Text;
                        submissionComments = depositAdjustmentApproval.SubmissionComments.Text;
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                                    "DepositAdjustmentApproval component is null in GetSubmissionComments().");
                    }
                }
                else
                {
                    // Uses a safe "as" cast, so a missing or wrong-typed component goes to the
                    // null-component error.
                    IAdjustmentApproval adjustmentApproval = CompList.GetByID(ADJUSTMENT_APPROVAL) as IAdjustmentApproval;
                    if (adjustmentApproval != null)
                    {
                        adjustmentComments = adjustmentApproval.Adjustment.Comments.Text;
                        submissionComments = adjustmentApproval.SubmissionComments.Text;
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                                    "AdjustmentApproval component is null in GetSubmissionComments().");
                    }
                }
            }
            else
            {
                // Without a saved key there is no item to read comments from, so both outputs stay
                // at the default string.
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                                "State values could not be retrieved in GetSubmissionComments().");
            }
            return result;
        }

        //	<summary>
        //	Updates the comments.
        //	</summary>
        //	<param name="p_strComments">Comments.</param>
        //	<returns>Result based on the success of the method.</returns>
        private Result UpdatesCommentsField(string p_strComments)
        {
            Result result = Result.Success;
            GetControlValueContaining("HTMLApprovalRejectionComments");
            // Queues a client command that sets the comments box to the given text, using the
            // decorated control name.
            result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName("HTMLApprovalRejectionComments"), p_strComments));
            return result;
        }


        //	<summary>
        //	Applet specific error codes.
        //	</summary>
        public struct ResultCodesApplet
        {
            /// <summary>
            /// Codes passed to Result for this applet's errors: 0 for a missing component, 1 for a
            /// failed load, 2 for a failed operation.
            /// </summary>
            public static long NULLComponent = 0;
            public static long FAILEDComponentLoad = 1;
            public static long FAILEDOperation = 2;
        }
    }
}
