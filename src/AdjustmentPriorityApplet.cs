/*
 * Child applet that opens the approval priority page in a modal window and, on save, closes it and
 * hands back the priority the user entered. InitView has to open the modal before
 * OnClickSavePriority can close it.
 */
namespace Welririx.Billing
{
	#region Using Directives
	using Welririx.Core.Business;
	using Welririx.Core;
	using Welririx.UI.Web.Controls;
	#endregion

	public class AdjustmentPriorityApplet : Welririx.UI.Web.ChildVisualApplet
	{
		private const int m_WIDTH = 300;
		private const int m_HEIGHT = 70;

		protected override string PageUrl
		{
			get
			{
				// The URL is built from the applet's page path, so the modal loads
				// AdjustmentPriority.aspx from that folder.
				return this.PagePath + "/AdjustmentPriority.aspx";
			}
		}

		public AdjustmentPriorityApplet()
		{

		}

		#region OnClick Methods

		public Result InitView()
		{
			Result result = Result.Success;
			string sTitle = "Approval Priority";
			// Opens a 550 by 350 modal titled "Approval Priority" and adds its outcome to the
			// running result.
			result += this.OpenModalWindow(this.PageUrl, 550, 350, sTitle);
			return result;
		}

		public Result OnClickSavePriority()
		{
			// Passes true and the current ebPriority value to CloseModalView.
			Result result = this.CloseModalView(true, this.GetControlValue("ebPriority"));
			return result;
		}
        #endregion

        #region Private Methods

        /// <summary>
        /// The message is looked up only when the string table exists. The box is shown only if
        /// that lookup succeeded and returned non-empty text.
        /// </summary>
        private Result DisplayMessage(string p_sMsgID, CmdShowMessageBox.MessageBoxType p_msgType)
        {
            Result result = Result.Success;
            string sMessage = NullDefault.StringDefault;
            if (ServerApplication.Strings != null)
            {
                result += ServerApplication.Strings.LoadLocalString(ref sMessage, this, p_sMsgID);
            }
            if (result.IsSuccess && sMessage != null && sMessage.Length > 0)
            {
                result += this.OpenMessageBox(sMessage, p_msgType);
            }
            return result;
        }

        #endregion
        

	}

}
