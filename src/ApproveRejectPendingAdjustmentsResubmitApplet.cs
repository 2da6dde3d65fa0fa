namespace Welririx.Billing
{
    using System;
    using System.Web.UI.WebControls;
    using Welririx.Core;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;
    using Label = Welririx.UI.Web.Controls.Label;

    /// <summary>
    /// This is the info viewer for a rejected account or deposit adjustment approval. It shows the
    /// submission and rejection comments, lets the reviewer enter resubmission comments and
    /// resubmit, and steps through grid rows with next and previous. The state key
    /// "AdjustmentApprovalKey" holds the prefixed key of the current row.
    /// </summary>
    public class ApproveRejectPendingAdjustmentsResubmitApplet : InfoViewerApplet
    {
        #region CONSTANTS

        private const string m_AdjustmentApprovalMoniker = "Welririx.Billing.AdjustmentApproval";
        private const string m_AdjustmentApprovalsMoniker = "Welririx.Billing.AdjustmentApprovalCollection";
        private const string m_DepositAdjustmentApprovalMoniker = "Welririx.Billing.DepositAdjustmentApproval";
        private const string m_DepositAdjustmentApprovalsMoniker = "Welririx.Billing.DepositAdjustmentApprovalCollection";
        private const string m_AdjustmentApproval = "AdjustmentApproval";
        private const string m_DepositAdjustmentApproval = "DepositAdjustmentApproval";
        #endregion

        #region STATE VALUES

        private const string m_svAdjustmentApprovalKey = "AdjustmentApprovalKey";
        private const string m_svSubmissionCommentsStatusBeforeClick = "SubmissionCommentsStatusBeforeClick";
        private const string m_svRejectionCommentsStatusBeforeClick = "RejectionCommentsStatusBeforeClick";
        private const string m_svReSubmissionCommentsStatusBeforeClick = "ReSubmissionCommentsStatusBeforeClick";
        private const string m_svReSubmissionStatusEnable = "ReSubmissionStatusEnable";
        private const string m_svReSubmissionComments = "ReSubmubmissionComments";

        #endregion

        #region VARIABLES

        private const string m_sResubmitInfoviewer = "ApproveRejectPendingAdjustmentsResubmit.aspx";

        private const string m_sSubmissionCommentsIcon = "Billing\\ApproveRejectResub\\32x32_Submission.gif";
        private const string m_sRejectionCommentsIcon = "Billing\\ApproveRejectResub\\32x32_Rejection.gif";
        private const string m_sReSubmissionCommentsIcon = "Billing\\ApproveRejectResub\\32x32_Resubmission.gif";

        #endregion

        #region OPERATIONS

        // define resultcodes for operations in AdjustAccount applet
        public struct ResultCodesApplet
        {
            // NULL Component
            public static long NULLComponent = 0;
            // Component Load failed
            public static long FAILEDComponentLoad = 1;
            // DB operation failed
            public static long FAILEDOperation = 2;
        }

        #endregion

        #region Applet Methods-Overriding Applet's Methods

        /// <summary>
        /// URL of Web Page
        /// This is now the fully qualified path instead of relative path so the URL
        /// can work with every application.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                // The path is built from PagePath, so the page resolves the same way under any
                // application.
                return PagePath + "/" + m_sResubmitInfoviewer;
            }
        }

        /// <summary>
        /// Called when the default values need to be set in the member ctrls/fields.
        /// Note to applet page developers...
        /// This method is called during system initialization (before the member ctrls/fields get set) as well as during a GUI object Clear
        /// (before the defaults get applied to the controls and member fields).
        /// For user defined attributes, applet page developers need only set the protected .m_oAppletData value to persist
        /// the value between active user events. This value will be copied automatically to the .Data property and persisted
        /// between the WEB client and server for the applet. Do not set the member control values in this method,
        /// set them in BindAftermemberctrls/fields, if required. The external Set methods can be used to set the applet data values, if required.
        /// </summary>
        /// <returns>Default values</returns>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;

            // Components are added only when the base defaults succeeded.
            result += base.SetDefaultValues();

            if (result.IsSuccess)
            {
                // Both components are created and registered under their fixed names here. Every
                // later lookup uses these names, and a component that fails to create leaves those
                // lookups returning null, which are reported as NULLComponent errors.
                IAdjustmentApproval oAdjustmentApproval = (IAdjustmentApproval)NewComponent(m_AdjustmentApprovalMoniker, CurrentUser);

                if (oAdjustmentApproval != null)
                {
                    this.CompList.Add(oAdjustmentApproval, m_AdjustmentApproval);
                }

                IDepositAdjustmentApproval oDepositAdjustmentApproval = (IDepositAdjustmentApproval)NewComponent(m_DepositAdjustmentApprovalMoniker, CurrentUser);

                if (oDepositAdjustmentApproval != null)
                {
                    this.CompList.Add(oDepositAdjustmentApproval, m_DepositAdjustmentApproval);
                }
            }

            return result;
        }

        /// <summary>
        /// Clean-up any state settings used (removed) by this applet
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // This clears every state value set by this applet, so the next opening does not
            // inherit the key, toggle states, enable flag or typed text.
            base.CleanUpStateSettings();

            // Remove all state value used
            this.ClearStateValue(m_svAdjustmentApprovalKey);
            this.ClearStateValue(m_svSubmissionCommentsStatusBeforeClick);
            this.ClearStateValue(m_svRejectionCommentsStatusBeforeClick);
            this.ClearStateValue(m_svReSubmissionCommentsStatusBeforeClick);
            this.ClearStateValue(m_svReSubmissionStatusEnable);
            this.ClearStateValue(m_svReSubmissionComments);
        }

        /// <summary>
        /// This method will initialize information required for this applet which is link to AdjustAccount applet.
        /// </summary>
        /// <param name="p_sAdjustmentApprovalKey">Adjustment approval key, used to extract the primary key information</param>
        /// <returns>Success/Failure</returns>
        public Result InitView(string p_sAdjustmentApprovalKey, string p_sGridID)
        {
            Result result = Result.Success;
            int iAdjustmentApprovalKey = NullDefault.IntDefault;
            AdjustmentType eType = AdjustmentType.AccountAdjustment;

            //Bug 51218 1.0.Cannot reviewed account adjustment after submitted twice
            result += GetAdjustmentApprovalDetails(p_sAdjustmentApprovalKey, out iAdjustmentApprovalKey, out eType);

            // Grid state is recorded only for a key that parsed.
            if (result.IsSuccess)
            {
                //set state values for infoviewer
                InitInfoViewer(p_sAdjustmentApprovalKey, eType, p_sGridID);
            }

            //Open the new Windows
            if (result.IsSuccess)
            {
                // The window is opened only for a key that parsed. The key is saved afterwards,
                // and only when opening succeeded, because InitialLoad of the new page reads it
                // from state.
                result += OpenWindow(PageUrl, 660, 686);

                //Save state value
                SaveStateValue(m_svAdjustmentApprovalKey, p_sAdjustmentApprovalKey);
            }
            return result;
        }

        /// <summary>
        /// This records what the base next/previous navigation needs: the starting key, the grid id
        /// and the column to step by. Without a grid state in the control values, the key and
        /// column are cleared again.
        /// </summary>
        private void InitInfoViewer(string p_sKey, AdjustmentType p_eType, object p_sGridId)
        {
            this.SaveStateValue("InfoViewerInitVal", p_sKey);
            InitInfoViewerComponentName(p_eType);

            //Bug 51218.3 Cannot go back to next primary key in review in infoviewer mode.
            if (VContext.ControlValues[p_sGridId] != null &&
                VContext.ControlValues[p_sGridId] is GridState)
            {
                this.SaveStateValue("InfoViewerGridName", p_sGridId);
                GridState oGridState = VContext.ControlValues[p_sGridId] as GridState;
                // An empty zoom column falls back to the grid's primary column, so navigation
                // always has a column to read keys from.
                if (oGridState.LastZoomColumn == null || oGridState.LastZoomColumn == "")
                {
                    this.SaveStateValue("LastZoomColumn", oGridState.PrimaryColumn);
                }
                else
                {
                    this.SaveStateValue("LastZoomColumn", oGridState.LastZoomColumn);
                }
                
            }
            else
            {
                this.SaveStateValue("InfoViewerInitVal", null);
                this.SaveStateValue("LastZoomColumn", null);
            }
        }

        private void InitInfoViewerComponentName(AdjustmentType p_eType)
        {
            // Any type other than deposit stores the account component name.
            if (p_eType == AdjustmentType.DepositAdjustment)
            {
                this.SaveStateValue("InfoViewerComponentName", m_DepositAdjustmentApproval);
            }
            else
            {
                this.SaveStateValue("InfoViewerComponentName", m_AdjustmentApproval);
            }
        }

        /// <summary>
        /// Retrieves component keys from AdjustmentApproval key
        /// </summary>
        /// <param name=p_sAdjustmentApprovalKey>AdjustmentApproval key</param>
        /// <param name=p_iAdjustmentApprovalKey>AdjustmentApproval key</param>
        /// <param name=p_eType>Adjustment type</param>
        /// <returns>Result</returns>
        private Result GetAdjustmentApprovalDetails(string p_sAdjustmentApprovalKey, out int p_iAdjustmentApprovalKey, out AdjustmentType p_eType)
        {
            Result result = Result.Success;
            p_iAdjustmentApprovalKey = NullDefault.IntDefault;
            p_eType = AdjustmentType.AccountAdjustment;

            try
            {
                // Keys have the form "<type>_<number>". For example, "D_42" gives a deposit
                // adjustment with key 42, and any other first part such as "A_42" gives an account
                // adjustment with key 42. Parts after the second are ignored, so "D_42_7" still
                // reads as 42.
                string[] sKeys = p_sAdjustmentApprovalKey.Split("_".ToCharArray());

                // A key without an underscore (one element) is reported as an invalid key, not
                // parsed. A null key throws inside the try and is caught, so the caller gets the
                // same error result either way.
                if (sKeys.Length > 1)
                {
                    // 1st element is an identifier to determine type of adjustment approval
                    // = 'D', AdjustmentType.DepositAdjustment
                    // = else, AdjustmentType.AccountAdjustment   
                    // 2nd element is the primary key
                    p_iAdjustmentApprovalKey = Converter.CastToInt(sKeys[1]);

                    // Only an exact, case-sensitive "D" selects the deposit type. Every other
                    // prefix, including "d", falls through to the account default set above.
                    if (sKeys[0].Equals(Converter.CastToString('D')))
                    {
                        p_eType = AdjustmentType.DepositAdjustment;
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "Invalid AdjustmentApproval key in GetAdjustmentApprovalDetails().");
                }
            }
            catch
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "Invalid AdjustmentApproval key in GetAdjustmentApprovalDetails().");
            }

            return result;
        }

        // Bug 51218.4 Cannot resubmit with changes., when the previous infoviewer's history.
        private Result GetHTMLResubmissionComments(IComponentCollection p_objComponents, AdjustmentType p_eType, out string p_sResubmissionComments)
        {
            // The first approval that is both Submitted and displayed supplies the text, and later
            // matches are ignored. If none match, the output stays the default string and the
            // result is still success.
            Result result = Result.Success;
            p_sResubmissionComments = NullDefault.StringDefault;

            // The collection is cast to the interface for the given type, so the type must match
            // the collection passed in.
            if (p_eType == AdjustmentType.DepositAdjustment)
            {
                foreach (IDepositAdjustmentApproval oDepositAdjustmentApproval in (p_objComponents as IDepositAdjustmentApprovalCollection))
                {
                    if (oDepositAdjustmentApproval.Status == ApprovalStatus.Submitted && oDepositAdjustmentApproval.IsDisplayed)
                    {
                        p_sResubmissionComments = oDepositAdjustmentApproval.SubmissionComments.Text;
                        break;
                    }
                }
            }
            else
            {
                foreach (IAdjustmentApproval oAdjustmentApproval in (p_objComponents as IAdjustmentApprovalCollection))
                {
                    if (oAdjustmentApproval.Status == ApprovalStatus.Submitted && oAdjustmentApproval.IsDisplayed)
                    {
                        p_sResubmissionComments = oAdjustmentApproval.SubmissionComments.Text;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get AdjustmentApproval Submission Comments
        /// </summary>
        /// <param name="p_sSubmissionComments">Submission comments</param>
        /// <returns>Success/Failure</returns>
        private Result GetSubmissionComments(out string p_sSubmissionComments)
        {
            Result result = Result.Success;
            p_sSubmissionComments = NullDefault.StringDefault;

            // The prefixed key saved by InitView or navigation decides which component the text
            // comes from. A missing key is an error, and the output stays the default string.
            object oStateValue = GetStateValue(m_svAdjustmentApprovalKey);

            // Bug 51218.1 
            if (oStateValue != null)
            {
                int iAdjustmentApprovalKey = NullDefault.IntDefault;
                AdjustmentType eType = AdjustmentType.AccountAdjustment;

                //Bug 51218.1 Cannot review account adjustment after submitted twice
                result += GetAdjustmentApprovalDetails(Converter.CastToString(oStateValue), out iAdjustmentApprovalKey, out eType);

                if (eType == AdjustmentType.DepositAdjustment)
                {
                    IDepositAdjustmentApproval oDepositAdjustmentApproval = 
                        CompList.GetByID(m_DepositAdjustmentApproval) as IDepositAdjustmentApproval;

                    if (oDepositAdjustmentApproval != null)
                    {
                        p_sSubmissionComments = oDepositAdjustmentApproval.SubmissionComments.Text;
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                            "AdjustmentApproval component is null in GetSubmissionComments().");
                    }
                }
                else
                {
                    IAdjustmentApproval oAdjustmentApproval = 
                        CompList.GetByID(m_AdjustmentApproval) as IAdjustmentApproval;

                    if (oAdjustmentApproval != null)
                    {
                        p_sSubmissionComments = oAdjustmentApproval.SubmissionComments.Text;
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
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "State values could not be retrieved in GetSubmissionComments().");
            }

            return result;
        }

        /// <summary>
        /// Get AdjustmentApproval Rejection Comments
        /// </summary>
        /// <param name="p_sRejectionComments">Rejection comments</param>
        /// <returns>Success/Failure</returns>
        private Result GetRejectionComments(out string p_sRejectionComments)
        {
            Result result = Result.Success;
            p_sRejectionComments = NullDefault.StringDefault;

            // Same key handling as GetSubmissionComments, but it reads the rejection comments.
            object oStateValue = GetStateValue(m_svAdjustmentApprovalKey);

            if (oStateValue != null)
            {
                int iAdjustmentApprovalKey = NullDefault.IntDefault;
                AdjustmentType eType = AdjustmentType.AccountAdjustment;

                result += GetAdjustmentApprovalDetails(Converter.CastToString(oStateValue), out iAdjustmentApprovalKey, out eType);
                
                if (eType == AdjustmentType.DepositAdjustment)
                {
                    IDepositAdjustmentApproval oDepositAdjustmentApproval = 
                        CompList.GetByID(m_DepositAdjustmentApproval) as IDepositAdjustmentApproval;

                    if (oDepositAdjustmentApproval != null)
                    {
                        p_sRejectionComments = oDepositAdjustmentApproval.RejectionComments.Text;
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                            "AdjustmentApproval component is null in GetRejectionComments().");
                    }
                }
                else
                {
                    IAdjustmentApproval oAdjustmentApproval = 
                        CompList.GetByID(m_AdjustmentApproval) as IAdjustmentApproval;

                    if (oAdjustmentApproval != null)
                    {
                        p_sRejectionComments = oAdjustmentApproval.RejectionComments.Text;
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                            "AdjustmentApproval component is null in GetRejectionComments().");
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "State values could not be retrieved in GetRejectionComments().");
            }

            return result;
        }

        /// <summary>
        /// This method will disable/enable Resubmission button
        /// </summary>
        /// <param name="p_bDisable">Disable/Enable button</param>
        /// <returns>Result</returns>
        private Result DisableResubmitButton(bool p_bDisable)
        {
            Result result = Result.Success;

            // Resubmit and Clear are switched together with the text field, so comments cannot be
            // cleared while resubmission is disabled.
            result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnResubmit", p_bDisable));
            result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnClear", p_bDisable));
            result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("HTMLResubmissionComments"), "enabled", !p_bDisable));
            return result;
        }

        /// <summary>
        /// This method will update the Comments field
        /// </summary>
        /// <param name="p_strComments">Rejection comments to update</param>
        /// <returns>Result</returns>
        private Result UpdatesCommentsField(string p_strComments)
        {
            Result result = Result.Success;
            // The field is updated on the client through a page command rather than by setting the
            // control directly.
            result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName("HTMLResubmissionComments"), p_strComments));
            return result;
        }

        #endregion

        #region Eventhandler

        /// <summary>
        /// InfoViewer Button Next is clicked. Method will be called
        /// </summary>
        /// <param name="p_val">key value (without token)</param>
        /// <returns>Result</returns>
        public override Result InfoNextButtonClicked(object p_val, bool p_bwindowClosed)
        {
            Result result = Result.Success;

            // A null or default-string key skips all adjustment handling and goes straight to the
            // base navigation unchanged.
            if (p_val != null && !p_val.Equals(NullDefault.StringDefault))
            {
                int iAdjustmentApprovalKey = NullDefault.IntDefault;
                AdjustmentType eType = AdjustmentType.AccountAdjustment;

                result += GetAdjustmentApprovalDetails(Converter.CastToString(p_val), out iAdjustmentApprovalKey, out eType);

                if (result.IsSuccess)
                {
                    // This runs before the base call, so the component name in state matches the
                    // key being navigated to. The type can change from one grid row to the next.
                    InitInfoViewerComponentName(eType);

                    // Save state value
                    SaveStateValue(m_svAdjustmentApprovalKey, p_val);

                    // The base navigation gets only the numeric part. The full prefixed key stays
                    // in state because later reads (comments, resubmit, InitialLoad) need the
                    // prefix to tell deposit from account.
                    result += base.InfoNextButtonClicked(Converter.CastToString(iAdjustmentApprovalKey), p_bwindowClosed);
                }

                // Status and field refresh run only when parsing and the base navigation both
                // succeeded, so a bad key leaves the previous record's fields on screen.
                if (result.IsSuccess)
                {
                    if (eType == AdjustmentType.DepositAdjustment)
                    {
                        result += CheckStatusForDepositAdjustment();
                    }
                    else
                    {
                        result += CheckStatusForAccountAdjustment();
                    }
                }

                if (result.IsSuccess)
                {
                    // Bug 51218.5 Cannot navigate the review infoviewer.
                    // Get submission comments
                    string sSubmissionComments = NullDefault.StringDefault;
                    result += GetSubmissionComments(out sSubmissionComments);

                    // The text is set directly when the control exists in this request. Otherwise
                    // a client command is sent to the decorated control name.
                    HTMLComments oHTMLSubmitComments = FindControl("HTMLSubmissionComments") as HTMLComments;
                    if(oHTMLSubmitComments != null)
                        oHTMLSubmitComments.Text = sSubmissionComments;
                    else
                        result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName("HTMLSubmissionComments"), sSubmissionComments));

                    // Get rejection comments
                    string sRejectionComments = NullDefault.StringDefault;
                    result += GetRejectionComments(out sRejectionComments);

                    HTMLComments oHTMLRejectionComments = FindControl("HTMLRejectionComments") as HTMLComments;
                    if (oHTMLRejectionComments != null)
                        oHTMLRejectionComments.Text = sRejectionComments;
                    else
                        result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName("HTMLRejectionComments"), sRejectionComments));
                }

                // This is set even when one of the steps above failed.
                PerformToWindow = true;
            }
            else
            {
                result += base.InfoNextButtonClicked(p_val, p_bwindowClosed);
            }
            return result;
        }

        /// <summary>
        /// InfoViewer Button Previous is clicked. Method will be called
        /// </summary>
        /// <param name="p_val">key value (without token)</param>
        /// <returns>Result</returns>
        public override Result InfoPreviousButtonClicked(object p_val, bool p_bwindowClosed)
        {
            Result result = Result.Success;

            // Same flow as InfoNextButtonClicked, applied to the previous record. Keep the two in
            // step when either is changed.
            if (p_val != null && !p_val.Equals(NullDefault.StringDefault))
            {
                int iAdjustmentApprovalKey = NullDefault.IntDefault;
                AdjustmentType eType = AdjustmentType.AccountAdjustment;

                result += GetAdjustmentApprovalDetails(Converter.CastToString(p_val), out iAdjustmentApprovalKey, out eType);

                if (result.IsSuccess)
                {
                    // The component name must be saved before the base call, for the same reason
                    // as in the Next handler.
                    InitInfoViewerComponentName(eType);

                    // Save state value
                    SaveStateValue(m_svAdjustmentApprovalKey, p_val);

                    result += base.InfoPreviousButtonClicked(Converter.CastToString(iAdjustmentApprovalKey), p_bwindowClosed);
                }

                if (result.IsSuccess)
                {
                    if (eType == AdjustmentType.DepositAdjustment)
                    {
                        result += CheckStatusForDepositAdjustment();
                    }
                    else
                    {
                        result += CheckStatusForAccountAdjustment();
                    }
                }

                if (result.IsSuccess)
                {
                    // Bug 51218.5 Cannot navigate the review infoviewer.
                    // Get submission comments
                    string sSubmissionComments = NullDefault.StringDefault;
                    result += GetSubmissionComments(out sSubmissionComments);

                    HTMLComments oHTMLSubmitComments = FindControl("HTMLSubmissionComments") as HTMLComments;
                    if (oHTMLSubmitComments != null)
                        oHTMLSubmitComments.Text = sSubmissionComments;
                    else
                        result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName("HTMLSubmissionComments"), sSubmissionComments));

                    // Get rejection comments
                    string sRejectionComments = NullDefault.StringDefault;
                    result += GetRejectionComments(out sRejectionComments);

                    HTMLComments oHTMLRejectionComments = FindControl("HTMLRejectionComments") as HTMLComments;
                    if (oHTMLRejectionComments != null)
                        oHTMLRejectionComments.Text = sRejectionComments;
                    else
                        result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName("HTMLRejectionComments"), sRejectionComments));
                }

                PerformToWindow = true;

            }
            else
            {
                result += base.InfoPreviousButtonClicked(p_val, p_bwindowClosed);
            }
            return result;
        }

        /// <summary>
        /// This method will be called when clear is pressed to set default empty values 
        /// in the "Resubmission comments".
        /// </summary>
        /// <returns>Result</returns>
        public override Result DefaultClearRule()
        {
            Result result = Result.Success;

            // Both the state and the field are emptied, so a later rebuild or a resubmit fallback
            // does not bring the old text back.
            SaveStateValue(m_svReSubmissionComments, NullDefault.StringDefault);
            result += UpdatesCommentsField(NullDefault.StringDefault);

            return result;
        }

        #endregion

        #region Button Click Event

        /// <summary>
        /// This method will be called when user clicks "Resubmit Reviewed Adjustment". 
        /// Adjustment will be resubmit back to Billing Account object
        /// </summary>
        /// <returns>Result</returns>
        public Result OnResubmitReviewedAdjustmentClick()
        {
            Result result = Result.Success;

            string sResubmissionComments = NullDefault.StringDefault;
            // Presence is tested under the decorated name, while the text is read by the
            // undecorated "HTMLResubmissionComments" match.
            if (GetControlValueContaining(GetDecoratedName("HTMLResubmissionComments")) != null)
            {
                sResubmissionComments = Converter.CastToString(GetControlValueContaining("HTMLResubmissionComments"));
            }
            // Bug 53610.2 password protected javascript issue.
            // Sometimes we will get null for above code when we are just updated view
            // using the old state value.
            else
            {

                // This is the fallback when the page was rebuilt from old state and the control
                // returned no value. It uses the text last saved by CheckStatus, LoadCommentsAgain
                // or the Clear rule, and if that is also missing the text stays empty.
                object o = GetStateValue(m_svReSubmissionComments);

                if (o != null)
                {
                    sResubmissionComments = Converter.CastToString(o);
                }
            }

            // The saved key decides which approval type is resubmitted. Without it nothing is
            // resubmitted and an error is returned.
            object oAdjustmentApprovalKey = GetStateValue(m_svAdjustmentApprovalKey);
            if (oAdjustmentApprovalKey != null)
            {
                int iAdjustmentApprovalKey = NullDefault.IntDefault;
                AdjustmentType eType = AdjustmentType.AccountAdjustment;

                result += GetAdjustmentApprovalDetails(Converter.CastToString(oAdjustmentApprovalKey), out iAdjustmentApprovalKey, out eType);

                if (result.IsSuccess)
                {
                    if (eType == AdjustmentType.DepositAdjustment)
                    {
                        result += ResubmitDepositAdjustment(sResubmissionComments);
                    }
                    else
                    {
                        result += ResubmitAccountAdjustment(sResubmissionComments);
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "Could not retrieve the state values in  OnResubmitReviewedAdjustmentClick().");
            }

            // Disable resubmit button
            if (result.IsSuccess)
            {
                // After a successful resubmit the enable flag is turned off, so any later rebuild
                // of the comments renders the resubmission text read-only.
                SaveStateValue(m_svReSubmissionStatusEnable, false);
                
                result += DisableResubmitButton(true);
                // Bug 53610.1
                // Block the infoviewer next/previous buttons.
                if (result.IsSuccess)
                {
                    // This locks the page state only when disabling the buttons also succeeded.
                    // The lock keeps the reviewer from navigating next or previous away after the
                    // resubmit.
                    result += Page.AddCommand(new CmdSetPageState(true));
                }
            }

            return result;
        }

        /// <summary>
        /// This method will call method called ResubmitRejectedAdjustment in Business Logic code (IAdjustmentApproval) 
        /// so that the Adjustment can be resubmit back to Billing Account object
        /// </summary>
        /// <param name="p_sResubmissionComments">Resubmission comments</param>
        /// <returns>Result</returns>
        private Result ResubmitAccountAdjustment(string p_sResubmissionComments)
        {
            Result result = Result.Success;

            IAdjustmentApproval oAdjustmentApproval = 
                (IAdjustmentApproval)CompList.GetByID(m_AdjustmentApproval);

            if (oAdjustmentApproval != null)
            {
                result += oAdjustmentApproval.ResubmitRejectedAdjustment(p_sResubmissionComments);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "AdjustmentApproval component is null in ResubmitAccountAdjustment().");
            }

            return result;
        }

        private Result CheckStatusForAccountAdjustment()
        {
            Result result = Result.Success;

            IAdjustmentApproval oAdjustmentApproval = 
                (IAdjustmentApproval)CompList.GetByID(m_AdjustmentApproval);

            if (oAdjustmentApproval != null)
            {
                // Update view
                result += Page.AddCommand(new CmdSetControlValue("ebAccount", oAdjustmentApproval.Adjustment.Account.Number));

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentTypeCode", 
                    oAdjustmentApproval.Adjustment.AdjustmentTypeSetup.Code));

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentReasonCode", oAdjustmentApproval.Adjustment.Reason.Code));

                // The amount is formatted as currency using the current culture.
                result += Page.AddCommand(new CmdSetControlValue("ebAmount", oAdjustmentApproval.Adjustment.Amount.ToString("c")));

                result += Page.AddCommand(new CmdSetControlValue("ebRejectedBy", oAdjustmentApproval.RejectedBy.EmployeeID));

                result += Page.AddCommand(new CmdSetControlValue("ebRejectedByName", oAdjustmentApproval.RejectedBy.Name));

                // The rejection date is bound to the component property rather than pushed as a
                // value like the other fields.
                result += SetControlAttribute("ebRejectionDate", "Bind", "AdjustmentApproval.RejectionDateTime");

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentTypeDesignation", 
                    oAdjustmentApproval.Adjustment.AdjustmentTypeSetup.Designation));

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentTypeDescription", 
                    oAdjustmentApproval.Adjustment.AdjustmentTypeSetup.Description));

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentReasonDescription",
                    oAdjustmentApproval.Adjustment.Reason.Description));

                // Determine whether to disable/enable resubmit button
                // Only enable button for:
                // Status = Rejected and IsDisplayed = true
                // Disable button if status due to business logic
                bool bStatus = true;

                string sResubmissionComments = NullDefault.StringDefault;

                // The resubmit controls are enabled only for a Rejected approval that is
                // displayed. A Rejected approval that is not displayed shows the submission
                // comments of the displayed, submitted approval on the same adjustment. Every
                // other status shows empty text with the controls disabled.
                if (oAdjustmentApproval.Status == ApprovalStatus.Rejected)
                {
                    if (oAdjustmentApproval.IsDisplayed == true)
                    {
                        bStatus = false;
                    }
                    else
                    {
                        // Means: this is not displayed.
                        // Means: this was once displayed.
                        if (oAdjustmentApproval.IsDisplayed == false) 
                        {
                            // Get re-submission comments
                            result += GetHTMLResubmissionComments(oAdjustmentApproval.Adjustment.AdustmentApprovals,
                                AdjustmentType.AccountAdjustment, out sResubmissionComments);
                        }
                    }
                }

                result += DisableResubmitButton(bStatus);

                result += UpdatesCommentsField(sResubmissionComments);

                // Save state
                SaveStateValue(m_svReSubmissionStatusEnable, !bStatus);
                // This saves the shown text, so the Clear rule, a rebuild or the resubmit fallback
                // start from the same value.
                SaveStateValue(m_svReSubmissionComments, sResubmissionComments);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "AdjustmentApproval component is null in CheckStatusForAdjustment().");
            }

            return result;
        }

        /// <summary>
        /// This method will load information from AdjustmentApproval object using the Approval Key
        /// </summary>
        /// <param name="p_iAdjustmentApprovalKey">AdjustmentApproval key, used to extract the primary key information</param>
        /// <returns>Success/Failure</returns>
        public Result LoadAccountAdjustment(int p_iAdjustmentApprovalKey)
        {
            Result result = Result.Success;

            IAdjustmentApproval oAdjustmentApproval = (IAdjustmentApproval)CompList.GetByID(m_AdjustmentApproval);

            // Bug 51218.1
            if (oAdjustmentApproval != null)
            {
                // The key must be set before LoadByKey, which loads the component from that key.
                oAdjustmentApproval.AdjustmentApprovalKey = p_iAdjustmentApprovalKey;
                result += oAdjustmentApproval.LoadByKey();
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "AdjustmentApproval component is null in LoadAccountAdjustment().");
            }

            return result;
        }

        /// <summary>
        /// This method will call method called ResubmitRejectedDepositAdjustment in Business Logic code (IDepositAdjustmentApproval) 
        /// so that the Adjustment can be resubmit back to Billing Account object
        /// </summary>
        /// <param name="p_sResubmissionComments">Resubmission comments</param>
        /// <returns>Result</returns>
        private Result ResubmitDepositAdjustment(string p_sResubmissionComments)
        {
            Result result = Result.Success;

            IDepositAdjustmentApproval oDepositAdjustmentApproval = 
                (CompList.GetByID(m_DepositAdjustmentApproval) as IDepositAdjustmentApproval);

            // Bug 51218.2
            if (oDepositAdjustmentApproval != null)
            {
                result += oDepositAdjustmentApproval.ResubmitRejectedDepositAdjustment(p_sResubmissionComments);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "DepositAdjustmentApproval component is null in ResubmitDepositAdjustment().");
            }

            return result;
        }

        private Result CheckStatusForDepositAdjustment()
        {
            Result result = Result.Success;

            IDepositAdjustmentApproval oDepositAdjustmentApproval = (CompList.GetByID(m_DepositAdjustmentApproval) as IDepositAdjustmentApproval);

            if (oDepositAdjustmentApproval != null)
            {
                // Update view
                result += Page.AddCommand(new CmdSetControlValue("ebAccount", oDepositAdjustmentApproval.DepositAdjustment.Account.Number));

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentTypeCode",
                    oDepositAdjustmentApproval.DepositAdjustment.AdjustmentTypeSetup.Code));

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentReasonCode",
                    oDepositAdjustmentApproval.DepositAdjustment.Reason.Code));

                result += Page.AddCommand(new CmdSetControlValue("ebAmount",
                    oDepositAdjustmentApproval.DepositAdjustment.Amount.ToString("c")));

                result += Page.AddCommand(new CmdSetControlValue("ebRejectedBy", oDepositAdjustmentApproval.RejectedBy.EmployeeID));

                result += Page.AddCommand(new CmdSetControlValue("ebRejectedByName", oDepositAdjustmentApproval.RejectedBy.Name));

                result += SetControlAttribute("ebRejectionDate", "Bind", "DepositAdjustmentApproval.RejectionDateTime");

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentTypeDesignation",
                    oDepositAdjustmentApproval.DepositAdjustment.AdjustmentTypeSetup.Designation));

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentTypeDescription",
                    oDepositAdjustmentApproval.DepositAdjustment.AdjustmentTypeSetup.Description));

                result += Page.AddCommand(new CmdSetControlValue("ebAdjustmentReasonDescription",
                    oDepositAdjustmentApproval.DepositAdjustment.Reason.Description));

                // Determine whether to disable/enable resubmit button
                // Only enable button for:
                // Status = Rejected and IsDisplayed = true
                // Disable button if status due to business logic
                bool bStatus = true;
                string sResubmissionComments = NullDefault.StringDefault;

                // Same rule as the account path: only a Rejected approval that is displayed
                // enables resubmission.
                if (oDepositAdjustmentApproval.Status == ApprovalStatus.Rejected)
                {
                    if (oDepositAdjustmentApproval.IsDisplayed == true)
                    {
                        bStatus = false;
                    }
                    else
                    {
                        // Means: this is not displayed.
                        // Means: this was once displayed.
                        if (oDepositAdjustmentApproval.IsDisplayed == false)
                        {
                            // Get re-submission comments
                            result += GetHTMLResubmissionComments(oDepositAdjustmentApproval.DepositAdjustment.DepositAdustmentApprovals,
                                AdjustmentType.DepositAdjustment, out sResubmissionComments);
                        }
                    }
                }
                
                result += DisableResubmitButton(bStatus);

                result += UpdatesCommentsField(sResubmissionComments);

                // Save state
                SaveStateValue(m_svReSubmissionStatusEnable, !bStatus);
                SaveStateValue(m_svReSubmissionComments, sResubmissionComments);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "DepositAdjustmentApproval component is null in CheckStatusForDepositAdjustment().");
            }

            return result;
        }

        /// <summary>
        /// This method will load information from DepositAdjustmentApproval object using the Approval Key
        /// </summary>
        /// <param name="p_sAdjustmentApprovalKey">Adjustment key, used to extract the primary key information</param>
        /// <returns>Success/Failure</returns>
        public Result LoadDepositAdjustment(int p_iAdjustmentApprovalKey)
        {
            Result result = Result.Success;

            IDepositAdjustmentApproval oDepositAdjustmentApproval = (CompList.GetByID(m_DepositAdjustmentApproval) as IDepositAdjustmentApproval);

            // Bug 51218.2
            if (oDepositAdjustmentApproval != null)
            {
                // The key must be set before LoadByKey, which loads the component from that key.
                oDepositAdjustmentApproval.DepositAdjustmentApprovalKey = p_iAdjustmentApprovalKey;

                result += oDepositAdjustmentApproval.LoadByKey();
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "DepositAdjustmentApproval component is null in LoadDepositAdjustment().");
            }

            return result;
        }
        #endregion

        #region Comments
        /// <summary>
        /// This method will be called when the InitialLoad is done.
        /// </summary>
        /// <returns>Result</returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result += base.InitialLoad();
            if (result.IsSuccess)
            {
                // Bug 51218.1
                // Get state value
                object oStateValue = GetStateValue(m_svAdjustmentApprovalKey);

                // Bug 51218.1
                // Bug 53513.A - Access an object reference that was null
                if (oStateValue != null)
                {
                    int iAdjustmentApprovalKey = NullDefault.IntDefault;
                    AdjustmentType eType = AdjustmentType.AccountAdjustment;

                    // The type from the saved key chooses which component is loaded by its numeric
                    // key. The screen fields are then filled from that component.
                    result += GetAdjustmentApprovalDetails(Converter.CastToString(oStateValue), out iAdjustmentApprovalKey, out eType);

                    // Loading runs only for a key that parsed. A parse error skips it but is still
                    // returned.
                    if (result.IsSuccess)
                    {
                        if (eType == AdjustmentType.DepositAdjustment)
                        {
                            result += LoadDepositAdjustment(iAdjustmentApprovalKey);

                            if (result.IsSuccess)
                            {
                                result += CheckStatusForDepositAdjustment();
                            }
                        }
                        else
                        {
                            result += LoadAccountAdjustment(iAdjustmentApprovalKey);

                            if (result.IsSuccess)
                            {
                                result += CheckStatusForAccountAdjustment();
                            }
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "State values could not be retrieved in InitialLoad().");
                }
            }

            // Comments are shown only when everything above succeeded, which ensures the component
            // read below has been loaded.
            if (result.IsSuccess)
            {
                // Get submission comments
                string sSubmissionComments = NullDefault.StringDefault;
                result += GetSubmissionComments(out sSubmissionComments);

                HTMLComments oHTMLSubmitComments = FindControl("HTMLSubmissionComments") as HTMLComments;
                if (oHTMLSubmitComments != null)
                    oHTMLSubmitComments.Text = sSubmissionComments;
                else
                    result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName("HTMLSubmissionComments"), sSubmissionComments));

                // Get rejection comments
                string sRejectionComments = NullDefault.StringDefault;
                result += GetRejectionComments(out sRejectionComments);

                HTMLComments oHTMLRejectionComments = FindControl("HTMLRejectionComments") as HTMLComments;
                if (oHTMLRejectionComments != null)
                    oHTMLRejectionComments.Text = sRejectionComments;
                else
                    result += Page.AddCommand(new CmdSetControlValue(GetDecoratedName("HTMLRejectionComments"), sRejectionComments));

                result += InitialCommentsDisplay();
            }

            return result;
        }

        /// <summary>
        /// This method will be called when the click event on Submission comments is been clicked.
        /// </summary>
        /// <param name="p_objInput">Inputs</param>
        /// <returns>Result</returns>
        public Result OnClickSubmissionComments(params object[] p_objInput)
        {
            Result result = Result.Success;

            object oValue = GetControlValueContaining(this.VContext.SourceID);
            string sStatus = NullDefault.StringDefault;

            // If the clicked control has no value, nothing changes and no rebuild happens.
            if (oValue != null)
            {
                sStatus = Converter.CastToString(oValue);

                // This toggles between states. A current label of "Hide" becomes "View"
                // (collapse), and any other value becomes "Hide" (expand). The state records the
                // new label so LoadCommentsAgain can rebuild the layout.
                if (sStatus.Equals("Hide"))
                {
                    SaveStateValue(m_svSubmissionCommentsStatusBeforeClick, "View");
                    result += SetControlValueContaining(this.VContext.SourceID, "View");
                }
                else
                {
                    SaveStateValue(m_svSubmissionCommentsStatusBeforeClick, "Hide");
                    result += SetControlValueContaining(this.VContext.SourceID, "Hide");
                }

                // clear template user control and reload comments section
                result += SwapView("uccCommentsAll", PagePath + "/AdjustAccountBlank.ascx");
                // reload comments user control
                result += LoadCommentsAgain();
            }

            return result;
        }

        /// <summary>
        /// This method will be called when the click event on Rejection comments is been clicked.
        /// </summary>
        /// <param name="p_objInput">Inputs</param>
        /// <returns>Result</returns>
        public Result OnClickRejectionComments(params object[] p_objInput)
        {
            Result result = Result.Success;

            object oValue = GetControlValueContaining(this.VContext.SourceID);
            string sStatus = NullDefault.StringDefault;

            if (oValue != null)
            {
                sStatus = Converter.CastToString(oValue);

                // Same toggle as the submission section. Rejection comments are never made
                // editable by the rebuild.
                if (sStatus.Equals("Hide"))
                {
                    SaveStateValue(m_svRejectionCommentsStatusBeforeClick, "View");
                    result += SetControlValueContaining(this.VContext.SourceID, "View");
                }
                else
                {
                    SaveStateValue(m_svRejectionCommentsStatusBeforeClick, "Hide");
                    result += SetControlValueContaining(this.VContext.SourceID, "Hide");
                }

                // clear template user control and reload comments section
                result += SwapView("uccCommentsAll", PagePath + "/AdjustAccountBlank.ascx");
                // reload comments user control
                result += LoadCommentsAgain();
            }

            return result;
        }

        /// <summary>
        /// This method will be called when the click event on Resubmission comments is been clicked.
        /// </summary>
        /// <param name="p_objInput">Inputs</param>
        /// <returns>Result</returns>
        public Result OnClickReSubmissionComments(params object[] p_objInput)
        {
            Result result = Result.Success;

            object oValue = GetControlValueContaining(this.VContext.SourceID);
            string sStatus = NullDefault.StringDefault;

            if (oValue != null)
            {
                sStatus = Converter.CastToString(oValue);

                // Opening the resubmission section reads the saved enable flag. The stored value
                // must be a bool, because it is unboxed directly.
                if (sStatus.Equals("Hide"))
                {
                    SaveStateValue(m_svReSubmissionCommentsStatusBeforeClick, "View");

                    // Bug 51218.4
                    // Check Enable status of the uccResubmission comments to re-render the component as disable
                    object oStatus = GetStateValue(m_svReSubmissionStatusEnable);

                    bool bReSubmissionCommentsEnable = false;
                    string sOption = "View";
                    if (oStatus != null)
                    {
                        bReSubmissionCommentsEnable = (bool)oStatus;

                        if (!bReSubmissionCommentsEnable)
                        {
                            sOption = "View";
                        }
                    }

                    result += SetControlValueContaining(this.VContext.SourceID, sOption);
                }
                else
                {
                    SaveStateValue(m_svReSubmissionCommentsStatusBeforeClick, "Hide");
                    result += SetControlValueContaining(this.VContext.SourceID, "Hide");
                }

                // clear template user control and reload comments section
                result += SwapView("uccCommentsAll", PagePath + "/AdjustAccountBlank.ascx");
                // reload comments user control
                result += LoadCommentsAgain();
            }

            return result;
        }

        /// <summary>
        /// This method will perform the initial displaying of comments buttons.
        /// 3 Comments in 1 Applet - (Submission, Rejection, and Resubmission Comments)
        /// </summary>
        /// <returns>Result</returns>
        private Result InitialCommentsDisplay()
        {
            Result result = Result.Success;
            int iTop = NullDefault.IntDefault;

            // Swapping in the blank view first discards any sections from an earlier render.
            // Otherwise re-adding them would produce duplicate control IDs.
            result += SwapView("uccCommentsAll", PagePath + "/AdjustAccountBlank.ascx");

            if (result.IsSuccess)
            {
                // Setup submission comments section
                result += Load_TextTemplate_UCC("ttSubmissionComments", "lblSubmissionComments", "View",
                    "OnClickSubmissionComments", ref iTop, "Submission Comments", m_sSubmissionCommentsIcon);

                // Setup rejection comments section (Display only - Not Editable)
                result += Load_TextTemplate_UCC("ttRejectionComments", "lblRejectionComments", "View",
                    "OnClickRejectionComments", ref iTop, "Rejection Comments", m_sRejectionCommentsIcon);

                // Setup resubmission comments section
                object oStatus = GetStateValue(m_svReSubmissionStatusEnable);

                bool bResubmissionCommentsEnable = false;
                string sOption = "View";
                if (oStatus != null)
                {
                    bResubmissionCommentsEnable = (bool)oStatus;

                    if (!bResubmissionCommentsEnable)
                    {
                        sOption = "View";
                    }
                }

                result += Load_TextTemplate_UCC("ttReSubmissionComments", "lblReSubmissionComments", sOption,
                    "OnClickReSubmissionComments", ref iTop, "Resubmission Comments", m_sReSubmissionCommentsIcon);
            }

            // Hide all comments section
            SaveStateValue(m_svSubmissionCommentsStatusBeforeClick, "View");
            SaveStateValue(m_svRejectionCommentsStatusBeforeClick, "View");
            SaveStateValue(m_svReSubmissionCommentsStatusBeforeClick, "View");

            return result;
        }

        /// <summary>
        /// This method will setup the comments based on the user event (Expand/Collapse)
        /// </summary>
        /// <param name="p_sUccId">Comments ButtonID</param>
        /// <param name="p_sTemplateId">Comments Label TemplateID</param>
        /// <param name="p_sLabelId">Comments LabelID</param>
        /// <param name="p_sLabelCaption">Comments Label Caption</param>
        /// <param name="p_sInfoviewerMethod">OnClick</param>
        /// <param name="p_bEnableComments">Enable/Disable Comments</param>
        /// <param name="p_bCommentsRequired">Show/Hide Comments Section</param>
        /// <param name="p_iTop">Top position of user control</param>
        /// <param name="p_sIconUrl">Icon location to be used for this group area</param>
        /// <param name="p_sBind">Binding to the appropriate state of the component being displayed</param>
        /// <param name="p_sGATitle">Group area title</param>
        /// <returns>Result</returns>
        private Result Load_TextTemplate_UCC_Comment(string p_sUccId, string p_sTemplateId, string p_sLabelId,
            string p_sLabelCaption, string p_sInfoviewerMethod, bool p_bEnableComments, bool p_bCommentsRequired,
            ref int p_iTop, string p_sIconUrl, string p_sBind, string p_sGATitle)
        {
            Result result = Result.Success;

            TextTemplate oTextTemplate = new TextTemplate();
            Label oLabel = new Label();
            // The user control is only used in the expanded layout. In the minimized layout it is
            // created but never added.
            UserControlContainer oUcc = new UserControlContainer();

            // Every section is added under "gaBlank", which comes from AdjustAccountBlank.ascx. If
            // that view has not been swapped in, nothing is added and the result is still success.
            GroupArea gaInnerUccComments = FindControl("gaBlank") as GroupArea;
            if (gaInnerUccComments != null)
            {
                GroupArea gaInnerComments = new GroupArea();

                if (gaInnerComments != null)
                {
                    // The section id is the label id with its first three characters removed. For
                    // example, "lblRejectionComments" gives "RejectionComments". The group area
                    // and HTML control IDs are built from it.
                    int i = p_sLabelId.IndexOf("lbl", 0);
                    string sSectionId = NullDefault.StringDefault; // we get the id until lbl inorder to place it in gagroup area title

                    if (i > -1)
                    {
                        sSectionId = p_sLabelId.Substring(3);
                    }

                    gaInnerComments.Title = p_sGATitle;
                    gaInnerComments.IconUrl = p_sIconUrl;
                    gaInnerComments.FollowsBottomEdge = false;
                    gaInnerComments.Expands = false;
                    gaInnerComments.Style.Add("TOP", Converter.CastToString(p_iTop) + "px");

                    // setup group area ID 
                    gaInnerComments.ID = "gaInnerComment" + sSectionId;

                    // add it to the component container (BlankApplet is the component container that holds all)
                    gaInnerUccComments.Controls.Add(gaInnerComments);

                    // p_bCommentsRequired chooses between the expanded layout (label plus comment
                    // control) and the minimized layout (label only). p_bEnableComments only
                    // decides whether the expanded text is editable.
                    if (p_bCommentsRequired)
                    {
                        #region Comments are expanded
                        // setup template for the comments button
                        if (oTextTemplate != null)
                        {
                            // setup label that will contain the button
                            oLabel.ID = p_sLabelId;
                            oLabel.Text = p_sLabelCaption;
                            oLabel.InfoViewer = p_sInfoviewerMethod;
                            oLabel.Width = 500;

                            // add it to the comments template
                            oTextTemplate.ID = p_sTemplateId;
                            oTextTemplate.Labels.Add(oLabel);

                            // setup comments template position
                            oTextTemplate.Template = "{0}";
                            oTextTemplate.Style.Add("POSITION", "absolute");
                            oTextTemplate.Width = 500;
                            oTextTemplate.Style.Add("LEFT", "40px");
                            // Inside each group area the caption label sits at 40px from the top
                            // and the comments user control at 60px (set below), both 40px from
                            // the left.
                            oTextTemplate.Style.Add("TOP", Converter.CastToString(40) + "px");

                            // add template user control to the group area
                            gaInnerComments.Controls.Add(oTextTemplate);
                        }

                        // setup the comments user control
                        if (oUcc != null)
                        {
                            // setup comment user control details
                            oUcc.ID = p_sUccId;
                            // The 550px width leaves room for the 40px left offset inside the
                            // group area.
                            oUcc.Height = Unit.Pixel(100);
                            oUcc.Width = Unit.Pixel(550);
                            oUcc.FollowsBottomEdge = false;
                            oUcc.FollowsRightEdge = false;
                            oUcc.Style.Add("POSITION", "absolute");
                            oUcc.Style.Add("LEFT", "40px");
                            oUcc.Style.Add("TOP", Converter.CastToString(60) + "px");
                            // setup to resize based on comments size
                            oUcc.ResizesToContent = true;

                            // add user control to the group area
                            gaInnerComments.Controls.Add(oUcc);
                        }

                        // load user control
                        this.SwapView(oUcc.ClientID, PagePath + "/AdjustAccountComments.ascx");

                        // AdjustAccountComments.ascx always brings a control named "HTMLComments".
                        // It is renamed at the end of this block, so the next section's freshly
                        // loaded control is the one found here, not an earlier one.
                        HTMLComments oHTMLComments = FindControl("HTMLComments") as HTMLComments;
                        if (oHTMLComments != null)
                        {
                            if (p_bEnableComments)
                            {
                                // Enable HTML Comments if it is opened
                                oHTMLComments.Enabled = true;
                                // setup group area height if it is opened 

                                gaInnerComments.Height = 250;
                                // An expanded, editable section takes 250px and moves the next
                                // section down by the same amount. For example, from a top of T
                                // the next section starts at T+250.
                                p_iTop = p_iTop + 250;
                            }
                            else
                            {
                                oHTMLComments.Enabled = false;

                                // set group area height if it is closed
                                gaInnerComments.Height = 180;
                                // A closed section is 180px high but advances the top by 200,
                                // which leaves a 20px gap. For example, T, then T+200.
                                p_iTop = p_iTop + 200;
                            }

                            object oStateValue;

                            // Bug 51218.1 
                            // HTML to display properly based on the .gif section of the applet.
                            switch (sSectionId.ToUpper())
                            {
                                case "RESUBMISSIONCOMMENTS":
                                    // The resubmission text comes from state rather than a
                                    // component, so text typed before a rebuild (saved in
                                    // LoadCommentsAgain) reappears.
                                    oStateValue = GetStateValue(m_svReSubmissionComments);
                                    if (oStateValue != null)
                                    {
                                        oHTMLComments.Text = Converter.CastToString(oStateValue);
                                    }
                                    break;
                                case "REJECTIONCOMMENTS":
                                    string sRejectionComments = NullDefault.StringDefault;
                                    result += GetRejectionComments(out sRejectionComments);
                                    if (result.IsSuccess)
                                    {
                                        oHTMLComments.Text = sRejectionComments;
                                    }
                                    break;
                                case "SUBMISSIONCOMMENTS":
                                    string sSubmissionComments = NullDefault.StringDefault;
                                    result += GetSubmissionComments(out sSubmissionComments);
                                    if (result.IsSuccess)
                                    {
                                        oHTMLComments.Text = sSubmissionComments;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            
                            // This rename gives each section a distinct ID. For example,
                            // "lblResubmissionComments" becomes "HTMLResubmissionComments", which
                            // is the name DisableResubmitButton, UpdatesCommentsField and
                            // LoadCommentsAgain look up.
                            oHTMLComments.ID = "HTML" + sSectionId;
                        }
                        #endregion
                    }
                    else
                    {
                        #region Comments are minimized
                        // setup group area height 
                        gaInnerComments.Height = 80;

                        // setup template for the comments button
                        if (oTextTemplate != null)
                        {
                            // setup label that will contain the button
                            oLabel.ID = p_sLabelId;
                            oLabel.Text = p_sLabelCaption;
                            oLabel.InfoViewer = p_sInfoviewerMethod;
                            oLabel.Width = 500; // setup button width to limit the text

                            // add it to the comments template
                            oTextTemplate.ID = p_sTemplateId;
                            oTextTemplate.Labels.Add(oLabel);

                            // setup comments template position
                            oTextTemplate.Template = "{0}";
                            oTextTemplate.Style.Add("POSITION", "absolute");
                            oTextTemplate.Style.Add("LEFT", "40px");
                            oTextTemplate.Width = 500;
                            oTextTemplate.Style.Add("TOP", Converter.CastToString(40) + "px");

                            // add template user control to the group area
                            gaInnerComments.Controls.Add(oTextTemplate);
                        }

                        // A minimized section takes 80px. Three minimized sections from a top of T
                        // sit at T, T+80 and T+160.
                        p_iTop = p_iTop + 80;
                        #endregion
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This method will setup the initial display of the comments buttons
        /// </summary>
        /// <param name="p_sTemplateId"></param>
        /// <param name="p_sLabelId"></param>
        /// <param name="p_sLabelCaption"></param>
        /// <param name="p_sInfoviewerMethod"></param>
        /// <param name="p_iTop"></param>
        /// <param name="p_sGroupAreaTitle"></param>
        /// <param name="p_sGroupAreaIcon"></param>
        /// <returns></returns>
        private Result Load_TextTemplate_UCC(string p_sTemplateId, string p_sLabelId, string p_sLabelCaption,
            string p_sInfoviewerMethod, ref int p_iTop, string p_sGroupAreaTitle, string p_sGroupAreaIcon)
        {
            Result result = Result.Success;
            string sSectionId = NullDefault.StringDefault;

            GroupArea gaInnerUccComments = FindControl("gaBlank") as GroupArea;
            if (gaInnerUccComments != null)
            {
                string sTop = Converter.CastToString(p_iTop);
                TextTemplate oTextTemplate = new TextTemplate();
                Label oLabel = new Label();
                GroupArea gaInnerComments = new GroupArea();

                if (gaInnerComments != null)
                {
                    gaInnerComments.Title = p_sGroupAreaTitle;
                    gaInnerComments.IconUrl = p_sGroupAreaIcon;
                    gaInnerComments.FollowsBottomEdge = false;
                    gaInnerComments.Expands = false;
                    gaInnerComments.Style.Add("TOP", sTop + "px");

                    // Retrieve section id 
                    int i = p_sLabelId.IndexOf("lbl", 0);
                    if (i > -1)
                    {
                        sSectionId = p_sLabelId.Substring(3);
                    }

                    // The ID uses the "gaInner" prefix, while the expanded and minimized views use
                    // "gaInnerComment". The two layouts therefore never share a group area ID.
                    gaInnerComments.ID = "gaInner" + sSectionId;
                    // Change according to the icon size
                    gaInnerComments.Height = 80;

                    // Callers pass the top by ref, so the value seen on return reflects this step.
                    // Increment height whenever new comments are added
                    p_iTop = p_iTop + 80;
                    // add it to the component container (BlankApplet is the component container that holds all)
                    gaInnerUccComments.Controls.Add(gaInnerComments);

                    // setup template for the comments button
                    if (oTextTemplate != null)
                    {
                        oLabel.ID = p_sLabelId;
                        oLabel.Text = p_sLabelCaption;
                        oLabel.InfoViewer = p_sInfoviewerMethod;
                        oLabel.Width = 500; // setup button width to limit the text

                        // add it to the comments template
                        oTextTemplate.ID = p_sTemplateId;
                        oTextTemplate.Labels.Add(oLabel);

                        // setup comments template position
                        oTextTemplate.Template = "{0}";
                        oTextTemplate.Style.Add("POSITION", "absolute");
                        oTextTemplate.Style.Add("LEFT", "40px");
                        oTextTemplate.Width = 500;
                        oTextTemplate.Style.Add("TOP", Converter.CastToString(40) + "px");

                        // add template user control to the group area
                        gaInnerComments.Controls.Add(oTextTemplate);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This method is support when the CurrentView action is called, 
        /// reload of comments is required, so that the UserControl can be a template that is 
        /// used for navigation (previous and next button)
        /// </summary>
        /// <returns>Result</returns>
        private Result LoadCommentsAgain()
        {
            // The top starts from the default and each section advances it by its own height, so
            // the call order sets the vertical order: submission, rejection, resubmission.
            Result result = Result.Success;
            int iTop = NullDefault.IntDefault;

            // 51218.4 Cannot resubmit with changes. Preserve change prior to refresh page
            object oReSubmissionComments = GetControlValueContaining("HTMLResubmissionComments");
            if (oReSubmissionComments != null)
            {
                SaveStateValue(m_svReSubmissionComments, Converter.CastToString(oReSubmissionComments));
            }

            object oSubmissionCommentsBeforeClick = GetStateValue(m_svSubmissionCommentsStatusBeforeClick);
            string sSubmissionCommentsBeforeClick = NullDefault.StringDefault;
            if (oSubmissionCommentsBeforeClick != null)
            {
                sSubmissionCommentsBeforeClick = Converter.CastToString(oSubmissionCommentsBeforeClick);
            }

            object oRejectionCommentsBeforeClick = GetStateValue(m_svRejectionCommentsStatusBeforeClick);
            string sRejectionCommentsBeforeClick = NullDefault.StringDefault;
            if (oRejectionCommentsBeforeClick != null)
            {
                sRejectionCommentsBeforeClick = Converter.CastToString(oRejectionCommentsBeforeClick);
            }

            object oReSubmissionCommentsBeforeClick = GetStateValue(m_svReSubmissionCommentsStatusBeforeClick);
            string sReSubmissionCommentsBeforeClick = NullDefault.StringDefault;
            if (oReSubmissionCommentsBeforeClick != null)
            {
                sReSubmissionCommentsBeforeClick = Converter.CastToString(oReSubmissionCommentsBeforeClick);
            }

            // A saved label of "Hide" means the section was open, so it is rebuilt expanded
            // (comments required = true) but read-only.
            if (sSubmissionCommentsBeforeClick.Equals("Hide"))
            {
                result += Load_TextTemplate_UCC_Comment("UccSubmissionComments", "ttSubmissionComments", "lblSubmissionComments",
                    "Hide", "OnClickSubmissionComments", false, true, ref iTop, m_sSubmissionCommentsIcon,
                    "AdjustmentApproval.SubmissionComments.Text", "Submission Comments");
            }
            else
            {
                result += Load_TextTemplate_UCC_Comment("UccSubmissionComments", "ttSubmissionComments", "lblSubmissionComments",
                    "View", "OnClickSubmissionComments", false, false, ref iTop, m_sSubmissionCommentsIcon,
                    "AdjustmentApproval.SubmissionComments.Text", "Submission Comments");
            }

            if (sRejectionCommentsBeforeClick.Equals("Hide"))
            {
                result += Load_TextTemplate_UCC_Comment("UccRejectionComments", "ttRejectionComments", "lblRejectionComments",
                    "Hide", "OnClickRejectionComments", false, true, ref iTop, m_sRejectionCommentsIcon,
                    "AdjustmentApproval.RejectionComments.Text", "Rejection Comments");
            }
            else
            {
                result += Load_TextTemplate_UCC_Comment("UccRejectionComments", "ttRejectionComments", "lblRejectionComments",
                    "View", "OnClickRejectionComments", false, false, ref iTop, m_sRejectionCommentsIcon,
                    "AdjustmentApproval.RejectionComments.Text", "Rejection Comments");
            }

            // Display Resubmission Comments 
            object oStatus = GetStateValue(m_svReSubmissionStatusEnable);

            bool bResubmissionCommentsEnable = false;
            string sOption = "View";
            if (oStatus != null)
            {
                bResubmissionCommentsEnable = (bool)oStatus;

                if (!bResubmissionCommentsEnable)
                {
                    sOption = "View";
                }
            }

            // The resubmission section is editable only when the saved enable flag is true, which
            // CheckStatus sets for a rejected, displayed approval.
            if (sReSubmissionCommentsBeforeClick.Equals("Hide"))
            {
                result += Load_TextTemplate_UCC_Comment("UccResubmissionComments", "ttResubmissionComments", "lblResubmissionComments",
                    "Hide", "OnClickReSubmissionComments", bResubmissionCommentsEnable, true, ref iTop, m_sReSubmissionCommentsIcon,
                    "AdjustmentApprovalClone.SubmissionComments.Text", "Resubmission Comments");
            }
            else
            {
                result += Load_TextTemplate_UCC_Comment("UccResubmissionComments", "ttResubmissionComments", "lblResubmissionComments",
                    sOption, "OnClickReSubmissionComments", bResubmissionCommentsEnable, false, ref iTop, m_sReSubmissionCommentsIcon,
                    "AdjustmentApprovalClone.SubmissionComments.Text", "Resubmission Comments");
            }

            return result;
        }
        #endregion
    }
}
