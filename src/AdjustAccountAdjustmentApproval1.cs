using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.Billing
{
	#region AdjustmentApproval Page
	/// <summary>
	/// Page that hosts the approval view; controls are declared here and filled by the applet, so
	/// the page itself holds no logic.
	/// </summary>
	public class AdjustAccountAdjustmentApproval1 : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.Label lblDescription;
		protected Welririx.UI.Web.Controls.GroupArea CommentsGroupArea;
		protected Welririx.UI.Web.Controls.TextTemplate ttCommentsLink;
		protected Welririx.UI.Web.Controls.UserControlContainer uccComments;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Handlers are wired before the base init so Load is hooked up ahead of any base
			// initialization.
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
		#endregion
	}
	#endregion
}
