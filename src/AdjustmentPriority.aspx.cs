/*
 * Page class for the approval priority dialog, with an empty load handler.
 */
namespace Welririx.Billing
{
	public class AdjustmentPriority : Welririx.UI.Web.Controls.Page
	{

		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
