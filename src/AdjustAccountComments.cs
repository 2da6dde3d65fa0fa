using System;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	/// <summary>
	/// Summary description for AdjustAccountComments.
	/// </summary>
	public class AdjustAccountComments : System.Web.UI.UserControl
	{
        /// <summary>
        /// Both fields are bound by ID to controls in the markup, so renaming either one breaks
        /// that binding.
        /// </summary>
        protected Welririx.UI.Web.Controls.HTMLComments Htmlcomments1;
        protected Welririx.UI.Web.Controls.HTMLComments HTMLComments;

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
			// Handlers are wired before base.OnInit runs, so that Load reaches Page_Load.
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
