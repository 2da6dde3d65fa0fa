using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.Search;

namespace Welririx.Billing
{
	#region User Control
	/// <summary>
	/// Search popup for adjustment types; filtering and loading are done by its applet.
	/// </summary>
	public class AdjustAccountAdjustmentTypePopup : System.Web.UI.UserControl
	{
		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.EditBox ebCode;
		protected Welririx.UI.Web.Controls.Grid grAdjTypes;
		protected Welririx.UI.Web.Controls.GridColumn gcIsTaxable;
		protected Welririx.UI.Web.Controls.DropDownBox ddDesignation;
		protected Welririx.UI.Web.Controls.CheckBox ckEffectiveOnly;
		protected Welririx.UI.Web.Controls.GridColumn gcPayOrder;
		protected Welririx.UI.Web.Controls.GridColumn gcLineItemSetupKey;
		protected Welririx.UI.Web.Controls.DropDownItem dropDownItem1;
		protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Component setup runs before the base init, following the designer pattern.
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
