/*
 * Declares the controls for a page that shows one pending account adjustment for approval or
 * rejection. These cover the account, type and reason codes with their descriptions, the type
 * designation, amount, submitter and submission date. A comments container and an approval
 * navigation bar sit alongside them. The class derives from InfoViewerPage and adds no logic, and
 * its initialization only attaches an empty load handler.
 */
namespace Welririx.Billing
{
	using System;
	using System.ComponentModel;




	using System.Xml.Schema;


    public class ApproveRejectPendingAdjustmentsApproval : Welririx.UI.Web.Controls.InfoViewerPage
    {
        /// <summary>
        /// Holds a user control that displays the comments for the adjustment.
        /// </summary>
        protected Welririx.UI.Web.Controls.UserControlContainer uccCommentsAll;
        protected Welririx.UI.Web.Controls.GroupArea gaOuter;
        protected Welririx.UI.Web.Controls.EditBox ebAdjustmentReasonDescription;
        protected Welririx.UI.Web.Controls.EditBox ebAdjustmentTypeDescription;
        protected Welririx.UI.Web.Controls.EditBox ebAdjustmentTypeDesignation;
        protected Welririx.UI.Web.Controls.EditBox ebSubmissionDate;
        protected Welririx.UI.Web.Controls.EditBox ebSubmittedBy;
        protected Welririx.UI.Web.Controls.EditBox ebAmount;
        protected Welririx.UI.Web.Controls.EditBox ebAdjustmentReasonCode;
        protected Welririx.UI.Web.Controls.EditBox ebAdjustmentTypeCode;
        protected Welririx.UI.Web.Controls.EditBox ebAccount;
        protected Welririx.UI.Web.Controls.NavigationBar nbApproval;
        protected Welririx.UI.Web.Controls.GroupArea gaAccountAdjustmentInformation;
        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Page_Load is attached to the Load event before base initialization runs, as the designer
        /// pattern requires. The handler itself does nothing.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion
    }
}
