using System;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	/// <summary>
	/// Summary description for AdjustAccountMain.
	/// </summary>
	public class AdjustAccountMain : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// The edit boxes show one adjustment's details; they are filled in from outside this
		/// class, since Page_Load does nothing.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox ebAdjustedBy;
        protected Welririx.UI.Web.Controls.EditBox ebAdjustmentDateTime;
		protected Welririx.UI.Web.Controls.EditBox ebTransaction;
        protected Welririx.UI.Web.Controls.EditBox ebReason;
        protected Welririx.UI.Web.Controls.GroupArea GroupArea1;
		protected Welririx.UI.Web.Controls.NavigationBar navBar;
		protected Welririx.UI.Web.Controls.EditBox ebAdjustmentDesc;
		protected Welririx.UI.Web.Controls.EditBox ebReasonDesc;
        protected Welririx.UI.Web.Controls.EditBox ebAccountNumber;
        protected Welririx.UI.Web.Controls.EditBox ebAdjustedByName;
        protected Welririx.UI.Web.Controls.EditBox ebAdjustmentType;
        /// <summary>
        /// Link that goes with uccComments, the container that shows the adjustment's comments.
        /// </summary>
        protected Welririx.UI.Web.Controls.TextTemplate ttCommentsLink;
        protected Welririx.UI.Web.Controls.UserControlContainer uccComments;
        protected Welririx.UI.Web.Controls.GroupArea GroupArea2;

		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here.
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent must run before base.OnInit, so Page_Load is attached before the
			// page raises Load.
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
