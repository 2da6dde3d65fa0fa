/*
 * Page behind the approval level setup screen. It declares a grid, a group area and a navigation
 * bar for the markup, and its load handler only sets the header title. OnInit wires that handler
 * before the base initialization runs.
 */
using System;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Business;

namespace Welririx.Billing
{
	#region AccountApprovalLevelSetup Page
	public class AdjustAccountApprovalLevelSetup : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar navBar;
		protected Welririx.UI.Web.Controls.Grid gridApprovalLevel;
		protected Welririx.UI.Web.Controls.GroupArea GroupArea1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			HeaderTitle = "Approval Levels Setup";
		}
		
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
	#endregion
}
