/*
 * Drives the modal window that asks for approval of an account adjustment. InitView stores the
 * adjustment in state and opens the window. InitialLoad reads it back through GetAdjustment and
 * fills lblDescription with either the advanced text or a sentence naming the amount, credit or
 * debit, the adjustment type and the required approval level. Submitting hands off to the base
 * SubmitAdjustment.
 */
using System;
using System.Text;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;

namespace Welririx.Billing
{
	public class AdjustAccountAdjustmentApprovalApplet : AdjustmentApprovalAppletBase
	{
		#region Constants
		private const string COMMENTS_GROUPAREA = "CommentsGroupArea";

		// Approval Window Dimensions
		private const int WIDTH	= 630;
		private const int NORMAL_HEIGHT	= 500;
		#endregion

		#region Constructor
		public AdjustAccountAdjustmentApprovalApplet() {}
		#endregion

		#region AdjustAccountAdjustmentApprovalApplet Properties
		protected override string PageUrl { get { return (PagePath + "/AdjustAccountAdjustmentApproval.aspx"); } }
		#endregion
		#region AdjustAccountAdjustmentApprovalApplet - Overrided Methods
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();

			return result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
		}
		#endregion
		#region AdjustAccountAdjustmentApprovalApplet - Initial methods
		public Result InitView(IAdjustment adjustment)
		{
			Result result = Result.Success;

			// A null adjustment is reported as ComponentIsNull, and the window is not opened
			// because the IsSuccess check below then fails.
			if (adjustment != null)
			{
				//Save adjustment to state for persistence
				SaveStateValue(AdjustmentApprovalAppletBase.STATE_IADJUSTMENT, adjustment);
			}
			else
			{
				result += new Result(
					this, 
					AdjustmentApprovalAppletBase.ResultCodesApplet.ComponentIsNull, 
					ResultSeverity.Error,  
					LoadLocalString("AdjustmentNullInitView"));
			}

			if (result.IsSuccess)
			{
				result += OpenModalWindow(PageUrl, WIDTH, NORMAL_HEIGHT, LoadLocalString("AppletTitle"));
			}

			return result;
		}
		#endregion
		#region AdjustAccountAdjustmentApprovalApplet - Overriden methods from ParentVisualApplet
		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result += base.InitialLoad();


			// GetAdjustment overwrites this reference with the adjustment saved by InitView. If
			// nothing of that type is in state, it returns an error and the new component is never
			// read.
			IAdjustment adjustment = ServerApplication.NewComponent<IAdjustment>();
			result += GetAdjustment(ref adjustment);

			if (result.IsSuccess)
			{
				// Advanced approvals use the shared text from GetAdvancedApprovalText, and all
				// others build the sentence locally.
				if (adjustment.IsAdvancedApprovalRequired)
				{
					result += SetDescriptionLabelTextAdvanced(adjustment);
				}
				else
				{
					result += SetDescriptionLabelText(adjustment);
				}
			}

			return result;
		}
		/// <summary>
		/// event handler for the Save button of the View.
		/// closes the View
		/// </summary>
		/// <returns></returns>
		public Result OnAdjustmentApprovalSubmitClick()
		{
			Result result = Result.Success;

			result += SubmitAdjustment();

			return result;
		}
		#endregion
		#region AdjustAccountAdjustmentApprovalApplet - PRIVATE UTILITY METHODS
		private Result SetDescriptionLabelText(IAdjustment adjustment)
		{
			Result result = Result.Success;

			//Set the amount sign if the adjustment type code doesn't specified the designation.
			decimal amount = adjustment.Amount;
			if (result.IsSuccess) 
			{
				// SetAmountSign may change the sign of the local copy by ref. The copy is written
				// back to the adjustment only on success, so the text and the approval-level
				// lookup below see the signed amount.
				result += adjustment.AdjustmentTypeSetup.SetAmountSign(ref amount);
				if (result.IsSuccess) 
				{
					adjustment.Amount = amount;
				}
			}
			if (result.IsSuccess) 
			{

				// Starts with a space so the word follows the amount in the template. An explicit
				// CR or DR designation wins over the sign: with neither designation, Amount -25
				// gives " credit", while Amount 0 leaves just the space.
				string strAmountType = " ";

				if (adjustment.AdjustmentTypeSetup.Designation.Equals("CR"))
				{
					strAmountType += "credit";
				}
				else if (adjustment.AdjustmentTypeSetup.Designation.Equals("DR"))
				{
					strAmountType += "debit";
				}
				else if (adjustment.Amount < 0)
				{
					strAmountType += "credit";
				}
				else if (adjustment.Amount > 0)
				{
					strAmountType += "debit";
				}


				string strApproval = NullDefault.StringDefault;
				
				// With a key above 1 the adjustment's own level name is shown. Otherwise the name
				// is looked up from the approval links for this adjustment type and amount.
				if (adjustment.ApprovalLevel.ApprovalLevelKey > 1)
				{
					strApproval = adjustment.ApprovalLevel.ApprovalLevelName;
				}
				else
				{
					result += GetPermittedApprovalLevelName(adjustment.Amount, adjustment.AdjustmentTypeSetup.LineItemSetupKey, out strApproval);
				}

				if (result.IsSuccess) 
				{
					// The type label is the code, plus a space and the description when one
					// exists, e.g. "ADJ Late fee" or just "ADJ".
					StringBuilder sbAdjustmentType = new StringBuilder();
					sbAdjustmentType.Append(adjustment.AdjustmentTypeSetup.Code);
					if (adjustment.AdjustmentTypeSetup.Description.Length > 0)
					{
						sbAdjustmentType.Append(" ");
						sbAdjustmentType.Append(adjustment.AdjustmentTypeSetup.Description);
					}

					string strDescription = NullDefault.StringDefault;


					strDescription = LoadLocalString("ApprovalRequired", adjustment.Amount.ToString("C"), strAmountType, sbAdjustmentType.ToString(), strApproval);

					Welririx.UI.Web.Controls.Label lblDescription = (Welririx.UI.Web.Controls.Label)FindControl("lblDescription");
					lblDescription.Text = strDescription;
				}
			}

			return result;
		}

		private Result SetDescriptionLabelTextAdvanced(IAdjustment adjustment)
		{
			Result result = Result.Success;

			string strApprovalText = NullDefault.StringDefault;


			result = GetAdvancedApprovalText(adjustment, out strApprovalText);

			if (result.IsSuccess) 
			{
				Welririx.UI.Web.Controls.Label lblDescription = (Welririx.UI.Web.Controls.Label)FindControl("lblDescription");

				if (lblDescription != null)
				{
					lblDescription.Text = strApprovalText;
				}
			}

			return result;
		}

		/// <summary>
		/// Finds the name of the lowest approval level whose link amount covers the absolute
		/// adjustment amount. The name keeps its default when no link is large enough or loading
		/// fails.
		/// </summary>
		private Result GetPermittedApprovalLevelName(decimal dAmount, int iLineItemSetupKey, out string sApprovalLevelName)
		{
			Result result = Result.Success;

			sApprovalLevelName = NullDefault.StringDefault;

			IApprovalLinkCollection iApprovalLinkCollection = (IApprovalLinkCollection)NewComponent("Welririx.Billing.ApprovalLinkCollection", CurrentUser);
			if (iApprovalLinkCollection != null)
			{
				iApprovalLinkCollection.LineItemSetup = iLineItemSetupKey;
				// Ascending order is what makes the first match below the smallest sufficient
				// limit.
				result += iApprovalLinkCollection.SetOrderBy("Amount", OrderByDirection.Asc);
				if (result.IsSuccess)
				{
					result += iApprovalLinkCollection.Load();
				}
			}
			else
			{
				result += new Result(
					this, 
					AdjustmentApprovalAppletBase.ResultCodesApplet.ComponentIsNull, 
					ResultSeverity.Error,  
					LoadLocalString("AdjustmentNullGetPermittedApprovalLevelName"));
			}

			if (result.IsSuccess)
			{
				foreach (IApprovalLink link in iApprovalLinkCollection)
				{
					// The sign is ignored, so a credit is checked by its size: with links at 100,
					// 500 and 1000, an amount of -250 picks the level of the 500 link.
					if (link.Amount >= System.Math.Abs(dAmount))
					{
						sApprovalLevelName = link.ApprovalLevel.Name;
						break;
					}
				}
				

			}

			return result;
		}


		#endregion
	}
}
