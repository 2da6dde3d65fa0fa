using System;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    /// <summary>
    /// Summary description for AdjustAccountBlank.
    /// </summary>
	public class AdjustAccountBlank : System.Web.UI.UserControl
	{
		/// <summary>
		/// Empty placeholder control; its group area comes from the markup.
		/// </summary>
		protected Welririx.UI.Web.Controls.GroupArea gaBlank;		
	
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
			// InitializeComponent runs before base.OnInit, so the Load handler is attached before
			// the page raises Load.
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
