/*
 * Shared base for adjustment approval applets. It registers an AdjustmentApproval managed
 * component, keeps the adjustment in state under STATE_IADJUSTMENT and clears it at cleanup.
 * GetAdjustment reads that state back. SubmitAdjustment copies the adjustment into the managed
 * approval, marks it submitted, attaches it to the adjustment, persists it by the advanced or
 * standard route and closes the view. GetAdvancedApprovalText builds the label text for advanced
 * approvals.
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
	public class AdjustmentApprovalAppletBase : ChildVisualApplet
	{
		#region Constants
		/// <summary>
		/// The approval applet's InitView writes this key and GetAdjustment reads it. Until it is
		/// stored, GetAdjustment and SubmitAdjustment fail with ComponentIsNull.
		/// </summary>
		protected const string STATE_IADJUSTMENT = "IAdjustment";
		//Managed Reference
		protected const string m_OBJ_AdjustmentApproval = "AdjustmentApproval";
		protected const string m_MON_AdjustmentApproval = "Welririx.Billing.AdjustmentApproval";
		#endregion

		#region Constructor
		public AdjustmentApprovalAppletBase() {}
		#endregion

		#region AdjustmentApprovalAppletBase Overrides
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();

			//Create Managed Component
            if (result.IsSuccess)
            {
                // SubmitAdjustment fetches this component from CompList by
                // m_OBJ_AdjustmentApproval. If it is missing there, submission fails with
                // ComponentIsNull.
                CompList.Add(m_MON_AdjustmentApproval, m_OBJ_AdjustmentApproval);
            }

			return result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(STATE_IADJUSTMENT);
		}
		#endregion
		#region AdjustmentApprovalAppletBase - Result Codes
		// Contains all local result codes
		public struct ResultCodesApplet
		{
			public static long ComponentIsNull = 0;
			public static long NOTFOUNDControl = 1;
		}
		#endregion
		#region AdjustmentApprovalAppletBase - Overrideable methods
		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result += base.InitialLoad();

			return result;
		}
		#endregion
		#region AdjustmentApprovalAppletBase - PRIVATE METHODS
		protected Result GetAdjustment(ref IAdjustment adjustment)
		{
			Result result = Result.Success;

			//Get the adjustment from state & transfer over
			object oAdjustment = GetStateValue(STATE_IADJUSTMENT);
			// The is test also rejects null and objects of any other type, leaving the caller's
			// reference untouched.
			if (oAdjustment != null && oAdjustment is IAdjustment)
			{
				adjustment = (IAdjustment)oAdjustment;
			}
			else
			{
				result += new Result(
					this, 
					AdjustmentApprovalAppletBase.ResultCodesApplet.ComponentIsNull, 
					ResultSeverity.Error,  
					LoadLocalString("AdjustmentNullGetAdjustment"));
			}

			return result;
		}

		protected Result SubmitAdjustment()
		{
			Result result = Result.Success;

			//Get the adjustment from state & transfer over
			IAdjustment iAdjustment = ServerApplication.NewComponent<IAdjustment>();
			IAdjustmentApproval iAdjustmentApproval = (IAdjustmentApproval)CompList.GetByID(m_OBJ_AdjustmentApproval);
			result += GetAdjustment(ref iAdjustment);

			if (result.IsSuccess)
			{
				if (iAdjustmentApproval != null)
				{
					// Each copy runs only if every earlier step succeeded, so the first failure
					// skips the remaining copies, the submission and closing the view.
					result += iAdjustmentApproval.Adjustment.CopyFrom(iAdjustment);
					if (result.IsSuccess) 
					{
						//Copy over account object, as it is necessary for enforcing
						//Security Region restrictions
						result += iAdjustmentApproval.Adjustment.Account.CopyFrom(iAdjustment.Account);
					}
					if (result.IsSuccess) 
					{
						//Copy over adjusted by object, as it is necessary for enforcing
						//Bill Run restrictions
						result += iAdjustmentApproval.Adjustment.AdjustedBy.CopyFrom(iAdjustment.AdjustedBy);
					}
					if (result.IsSuccess) 
					{
						result += iAdjustmentApproval.Adjustment.AdjustmentTypeSetup.CopyFrom(iAdjustment.AdjustmentTypeSetup);
					}
					if (result.IsSuccess) 
					{
						result += iAdjustmentApproval.Adjustment.Reason.CopyFrom(iAdjustment.Reason);
					}
					if (result.IsSuccess) 
					{
						result += iAdjustmentApproval.Adjustment.Comments.CopyFrom(iAdjustment.Comments);
					}
					if (result.IsSuccess) 
					{
						// The submission is stamped with the current employee and the machine's
						// local time before the approval is attached to the adjustment.
						iAdjustmentApproval.Status = ApprovalStatus.Submitted;
						iAdjustmentApproval.SubmittedBy.EmployeeID = CurrentUser.Employee.EmployeeID;
						iAdjustmentApproval.SubmissionDateTime = System.DateTime.Now;
					
						result += iAdjustment.AdustmentApprovals.Add(iAdjustmentApproval);
						if (result.IsSuccess)
						{
							// Advanced approvals persist through the adjustment's advance approval
							// instance; all others persist through the approval's own submission
							// call.
							if (iAdjustment.IsAdvancedApprovalRequired)
							{
								result += iAdjustment.GetAdvanceApprovalInstance().Add();
							}
							else
							{
								result += iAdjustmentApproval.AddAdjustmentApprovalSubmission();
							}
						}
					}
					if (result.IsSuccess) 
					{
						// The view is closed with the approval's copy of the adjustment, not the
						// object from state.
						result += CloseModalView(true, iAdjustmentApproval.Adjustment);
					}
				}
				else
				{
					result += new Result(
						this, 
						AdjustmentApprovalAppletBase.ResultCodesApplet.ComponentIsNull, 
						ResultSeverity.Error,  
						LoadLocalString("AdjustmentNullOnAdjustmentApprovalSubmitClick"));
				}
			}

			return result;
		}

		protected Result GetAdvancedApprovalText(IAdjustment adjustment, out string approvalText)
		{
			Result result = Result.Success;
			string strApprovalText = NullDefault.StringDefault;

			// Text is built only for a level key above 1. Otherwise approvalText stays at
			// NullDefault.StringDefault, which SetDescriptionLabelTextAdvanced puts on the label
			// as it is.
			if (adjustment.ApprovalLevel.ApprovalLevelKey > 1)
			{
				StringBuilder sbAdjustmentType = new StringBuilder();
				sbAdjustmentType.Append(adjustment.AdjustmentTypeSetup.Code);
				if (adjustment.AdjustmentTypeSetup.Description.Length > 0)
				{
					sbAdjustmentType.Append(" ");
					sbAdjustmentType.Append(adjustment.AdjustmentTypeSetup.Description);
				}
				// Parent adjustments show ApprovalAmount instead of Amount and use the package
				// wording.
				if (adjustment.IsParentAdjustment)
				{
					strApprovalText = LoadLocalString("AdvancedPackageApprovalRequired", adjustment.ApprovalAmount.ToString("C"), sbAdjustmentType.ToString());
				}
				else
				{
					strApprovalText = LoadLocalString("AdvancedApprovalRequired", adjustment.Amount.ToString("C"), sbAdjustmentType.ToString());
				}
			}

			approvalText = strApprovalText;
			return  result;
		}
		#endregion
	}
}
