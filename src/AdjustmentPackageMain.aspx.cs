/*
 * Declares the controls for an adjustment package page: account, adjuster, adjustment date and
 * time, type, reason, priority, approval and adjustment totals, bill type, a last-bills count, and
 * penalty and interim-bill check boxes. The class has no logic of its own. Initialization only
 * attaches an empty load handler, so any behaviour comes from the base page and the markup that
 * binds these fields.
 */
namespace Welririx.Billing
{
	#region Using directives 

	using System;
	using Welririx.Core;
	using Welririx.UI.Web.Controls;
	using Welririx.Core.Business;

	#endregion

	public class AdjustmentPackageMain : Welririx.UI.Web.Controls.Page
	{
		//page controls
		protected Welririx.UI.Web.Controls.GroupArea GroupArea1;
		protected Welririx.UI.Web.Controls.EditBox ebAccountNumber;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustedBy;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustedByName;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentDateTime;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentType;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentTypeDesc;
		protected Welririx.UI.Web.Controls.EditBox ebTotalApprovalAmount;
		protected Welririx.UI.Web.Controls.EditBox ebTotalAdjustmentAmount;
		protected Welririx.UI.Web.Controls.EditBox ebReason;
		protected Welririx.UI.Web.Controls.EditBox ebReasonDesc;
		protected Welririx.UI.Web.Controls.EditBox ebPriority;
		protected Welririx.UI.Web.Controls.EditBox ebPriorityDesc;
		protected Welririx.UI.Web.Controls.EditBox ebLastXBills;
		protected Welririx.UI.Web.Controls.Label lblLastXBills;
		protected Welririx.UI.Web.Controls.Label lblLoadBills;

		protected Welririx.UI.Web.Controls.DropDownBox ddbDefaultAdjustmentTypeSpecifier;
		protected Welririx.UI.Web.Controls.EditBox ebSpecificAdjustmentType;
		protected Welririx.UI.Web.Controls.TabPane tpAdjustmentDetails;
		protected Welririx.UI.Web.Controls.EditBox ebBillType;
		protected Welririx.UI.Web.Controls.CheckBox chkIncludePenalty;
		protected Welririx.UI.Web.Controls.CheckBox chkIncludeInterimBills;

		/// <summary>
		/// The body is empty, so the load stage adds nothing beyond what the base page does.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so that Page_Load is attached to the Load
		/// event before the page leaves initialization.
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
