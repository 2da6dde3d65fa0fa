/*
 * Defines the page for resubmitting an adjustment. It declares its buttons, edit boxes, group
 * areas, navigation bar and comments container as protected fields, and its only logic sets the
 * header title. OnInit calls InitializeComponent to attach Page_Load to the Load event before
 * initialization continues.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Welririx.Billing {	
	public class ApproveRejectPendingAdjustmentsResubmit : Welririx.UI.Web.Controls.InfoViewerPage
	{
		/// <summary>
		/// Protected fields named after control IDs are the usual Web Forms way to bind them to
		/// same-named controls in the page markup.
		/// </summary>
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button button3;
		protected Welririx.UI.Web.Controls.EditBox ebAccount;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentTypeCode;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentReasonCode;
		protected Welririx.UI.Web.Controls.EditBox ebAmount;
		protected Welririx.UI.Web.Controls.EditBox ebRejectedBy;
		protected Welririx.UI.Web.Controls.EditBox ebRejectionDate;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentTypeDesignation;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentTypeDescription;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentReasonDescription;
		protected Welririx.UI.Web.Controls.GroupArea gaAccountAdjustmentInformation;
		protected Welririx.UI.Web.Controls.NavigationBar nbResubmission;
		protected Welririx.UI.Web.Controls.Button button5;
		protected Welririx.UI.Web.Controls.Button button6;
		protected Welririx.UI.Web.Controls.Button button7;
		protected Welririx.UI.Web.Controls.UserControlContainer uccCommentsAll;
		protected Welririx.UI.Web.Controls.GroupArea gaOuter;
		protected Welririx.UI.Web.Controls.Button button4;
		

		private void Page_Load(object sender, System.EventArgs e)
		{
			 // This runs on every request, postbacks included, because there is no IsPostBack
			 // check.
			 base.HeaderTitle = "Resubmit Adjustment";
		}

		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			// The base call still raises the page's Init event, so subscribers to Init keep
			// working.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
	}
}
