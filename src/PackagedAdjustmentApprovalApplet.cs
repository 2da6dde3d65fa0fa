/*
 * Modal applet that summarises a package of adjustments for approval. InitView chooses the
 * adjustment to show, saves it and the whole collection in state, and opens a modal window titled
 * for a single adjustment or a package. On load, both are read back, a single-adjustment or
 * package user control is swapped in, and its group area is rebuilt with DynamicGUI. That summary
 * lists per-type totals of the child adjustments, the chosen adjustment's amount and approval
 * amount, and optional approval text. The submit handler closes the modal and returns the approval
 * component, and clean-up clears the state keys.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public class PackagedAdjustmentApprovalApplet : AdjustmentApprovalAppletBase
    {
        /// <summary>
        /// State keys for values saved by this applet; STATE_IADJUSTMENTS holds the full collection
        /// written by InitView.
        /// </summary>
        private const string STATE_IADJUSTMENTS = "IAdjustments";
        private const string STATE_BILLS_TO_LOAD = "BillsToLoad";
        private const string STATE_INCLUDE_PENALTY = "IncludePenalty";
        private const string STATE_INCLUDE_INTERIM_BILLS = "InterimBills";
        private const string STATE_BILL_TYPE_KEY = "BillTypeKey";

        /// <summary>
        /// Width and height in the OpenModalWindow call.
        /// </summary>
        private const int WIDTH = 630;
        private const int PACKAGED_ADJUSTMENT_HEIGHT = 600;

        /// <summary>
        /// IDs of the group areas inside the swapped-in user controls; they can only be found after
        /// SwapView has loaded that control.
        /// </summary>
        private const string PACKAGE_GROUPAREA = "PackageGroupArea";
        private const string SINGLE_ADJUSTMENT_GROUPAREA = "SingleAdjustmentGroupArea";
        private const string COMMENTS_GROUPAREA = "CommentsGroupArea";

        protected override string PageUrl
        {
            get { return this.PagePath + "/PackagedAdjustmentApproval.aspx"; }
        }

        public PackagedAdjustmentApprovalApplet()
            :
            base()
        {
        }
        #region SetDefaultValues, CleanUpStateSettings
        #region SetDefaultValues
        protected override Result SetDefaultValues()
        {
            Result Result = Welririx.Core.Result.Success;
            Result += base.SetDefaultValues();
            return Result;
        }
        #endregion SetDefaultValues


        #region CleanUpStateSettings
        /// <summary>
        /// Calls base first, then clears the chosen adjustment, the collection and the other keys
        /// used by this applet.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            //clean up any applet state values that are not in the component
            this.ClearStateValue(AdjustmentApprovalAppletBase.STATE_IADJUSTMENT);
            this.ClearStateValue(STATE_IADJUSTMENTS);
            this.ClearStateValue(STATE_INCLUDE_PENALTY);
            this.ClearStateValue(STATE_INCLUDE_INTERIM_BILLS);
            this.ClearStateValue(STATE_BILL_TYPE_KEY);
        }
        #endregion CleanUpStateSettings
        #endregion SetDefaultValues, CleanUpStateSettings


        #region InitView
        /// <summary>
        /// Opens a Package Approval modal window.
        /// </summary>
        public Result InitView(IAdjustmentCollection adjustments)
        {
            Welririx.Core.Result Result = Welririx.Core.Result.Success;
            
            // A null collection adds a ComponentIsNull error, which also stops the window from
            // opening below.
            if (adjustments != null)
            {
                // For a package with a single child the child adjustment is used; otherwise the parent
                // adjustment, which carries the totals of the whole package, is used for the approval.
                IAdjustment iAdjustment = null;

                if (PackageContainsOnlyOneChild(adjustments))
                {
                    // With two members this picks the single non-parent entry; if no entry
                    // matches, null is saved and rendering later reports an error.
                    iAdjustment = adjustments.Cast<IAdjustment>().FirstOrDefault(x => !x.IsParentAdjustment);
                }
                else
                {
                    iAdjustment = adjustments.Cast<IAdjustment>().FirstOrDefault(x => x.IsParentAdjustment);
                }

                this.SaveStateValue(AdjustmentApprovalAppletBase.STATE_IADJUSTMENT, iAdjustment);
                this.SaveStateValue(STATE_IADJUSTMENTS, adjustments);
            }
            else
            {
                Result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, this.LoadLocalString("AdjustmentNullInitView"));
            }

            // Result succeeds only when adjustments was not null, so the second
            // PackageContainsOnlyOneChild call is safe from a null collection.
            if (Result.IsSuccess)
            {
                string windowTitle = this.LoadLocalString("AppletTitle");
                if (PackageContainsOnlyOneChild(adjustments))
                {
                    windowTitle = this.LoadLocalString("SingleAdjustmentAppletTitle");
                }

                Result += this.OpenModalWindow(this.PageUrl, PackagedAdjustmentApprovalApplet.WIDTH, PackagedAdjustmentApprovalApplet.PACKAGED_ADJUSTMENT_HEIGHT, windowTitle);
            }

            return Result;
        }
        #endregion InitView

        #region InitialLoad
        /// <summary>
        /// Set up the initial UI
        /// </summary>
        protected override Result InitialLoad()
        {
            Welririx.Core.Result Result = Welririx.Core.Result.Success;

            // Base load runs first; its result joins the others, and any failure stops the steps
            // below.
            Result += base.InitialLoad();

            // The new component is only a placeholder that GetAdjustment fills through ref.
            IAdjustment adjustment = ServerApplication.NewComponent<IAdjustment>();
            Result += GetAdjustment(ref adjustment);
            if (Result.IsSuccess)
            {
                IAdjustmentCollection adjustments = ServerApplication.NewComponent<IAdjustmentCollection>();
                // Reads the collection saved by InitView; if state lacks it, an error is added and
                // nothing is rendered.
                Result += GetAdjustments(ref adjustments);
                if (Result.IsSuccess)
                {
                    GroupArea groupArea = null;
                    // Applies the same count test as InitView, so the view matches the adjustment
                    // chosen there.
                    if (PackageContainsOnlyOneChild(adjustments))
                    {
                        this.SwapView("uccGroupArea", this.PagePath + "/PackagedAdjustmentApprovalDynamicSingleAdjustment.ascx");
                        groupArea = this.FindControl(SINGLE_ADJUSTMENT_GROUPAREA) as GroupArea;
                    }
                    else
                    {
                       this.SwapView("uccGroupArea", this.PagePath + "/PackagedAdjustmentApprovalDynamicPackage.ascx");
                       groupArea = this.FindControl(PACKAGE_GROUPAREA) as GroupArea;
                    }

                    if (groupArea != null)
                    {
                        // Clears the group area so the summary is built from empty on each load.
                        groupArea.Controls.Clear();
                        DynamicGUI dynamicGUI = new DynamicGUI(groupArea);

                        if (dynamicGUI != null)
                        {
                            dynamicGUI.SetToDefaultParent();

                            Result += RenderPackagedAdjustmentSummaryInfo(dynamicGUI, adjustments);
                        }
                    }
                }
            }

            return Result;
        }  
        #endregion InitialLoad

        #region Handling Package Approval Submit

        /// <summary>
        /// SubmitButtonClick on the parent applet calls this method...
        /// it should initiate the whole adjustment approval process.
        /// </summary>
        public Result OnAdjustmentApprovalSubmitClick()
        {
            // Looks up the approval component in CompList by m_OBJ_AdjustmentApproval and hands it
            // to CloseModalView along with true.
            Welririx.Core.Result Result = Welririx.Core.Result.Success;

            IAdjustmentApproval adjustmentApproval = (IAdjustmentApproval)this.CompList.GetByID(m_OBJ_AdjustmentApproval);

            Result += this.CloseModalView(true, adjustmentApproval);

            return Result;
        }


        #endregion Handling Package Approval Submit

        #region Private methods

        /// <summary>
        /// Counts members only: 2 means a parent plus one child, while 3 means two children and
        /// takes the package path; the parent flag is not checked here.
        /// </summary>
        private bool PackageContainsOnlyOneChild(IAdjustmentCollection adjustments)
        {
            return adjustments.Count == 2;
        }

        /// <summary>
        /// Render Information about the adjustment package.
        /// </summary>
        private Result RenderPackagedAdjustmentSummaryInfo(DynamicGUI dynamicGui, IAdjustmentCollection adjustments)
        {
            Result result = Result.Success;

            StringBuilder sb = new StringBuilder();
            string space = " ";
            // Totals come from the adjustment saved by InitView, the child for a single-child
            // package and the parent otherwise, rather than from the collection.
            IAdjustment iAdjustment = this.GetStateValue(STATE_IADJUSTMENT) as IAdjustment;
            if (iAdjustment != null)
            {
                // we need the values from the IAdjustment and not from the IAdjustmentCollection because the
                // IAdjustment was the parent IAdjustment of the package and contains the total amounts of all
                // the other children.
                decimal adjustmentAmount = iAdjustment.Amount;
                decimal approvalAmount = iAdjustment.ApprovalAmount;

                // aggregate information by adjustment type
                if (result.IsSuccess)
                {
                    // Groups the children by type code, and Min of identical codes is that code.
                    // Children X 10, X 20 and Y 5 give (X, 2, 30) and (Y, 1, 5).
                    var aggregateByType = adjustments
                        .Cast<IAdjustment>()
                        .Where(b => !b.IsParentAdjustment)
                        .GroupBy(x => x.AdjustmentTypeSetup.Code)
                        .Select(a => new
                        {
                            Type = a.Min(c => c.AdjustmentTypeSetup.Code),
                            Count = a.Count(),
                            Amount = a.Sum(t => t.Amount)
                        });

                    // Numbers each group so control IDs stay unique, such as ttTotalByType1 and
                    // lblTotalByType1; i also rises for blank types, so those still count toward
                    // the separator.
                    int i = 0;
                    string textTemplateIdByType = string.Empty;
                    string labelIdByType = string.Empty;
                    foreach (var a in aggregateByType)
                    {
                        i++;
                        textTemplateIdByType = "ttTotalByType" + i.ToString();
                        labelIdByType = "lblTotalByType" + i.ToString();

                        if (!a.Type.IsNullOrWhitespace())
                        {
                            dynamicGui.SetToDefaultParent();
                            result += dynamicGui.AddTextTemplate(textTemplateIdByType, "{0}", 500, true, "BulletImage.gif");
                            if (result.IsSuccess)
                            {
                                dynamicGui.SetParent(textTemplateIdByType);

                                // A count above one selects the plural caption; each caption gets
                                // the count, the type code and the amount as currency.
                                if (a.Count > 1)
                                {
                                    result += dynamicGui.AddLabel(labelIdByType, 
                                        this.LoadLocalString("TotalByTypePluralDynamicCaption", a.Count.ToString(), a.Type, a.Amount.ToString("C")));
                                }
                                else
                                {
                                    result += dynamicGui.AddLabel(labelIdByType,
                                        this.LoadLocalString("TotalByTypeDynamicCaption", a.Count.ToString(), a.Type, a.Amount.ToString("C")));
                                }
                            }
                        }
                    }

                    // The separator is added only when at least one child group was found.
                    if (i > 0)
                    {
                        dynamicGui.SetToDefaultParent();
                        result += dynamicGui.AddTextTemplate("ttSeparator", "{0}", 500, false);
                        dynamicGui.SetParent("ttSeparator");
                        result += dynamicGui.AddBlankLine();
                    }
                }

                // Builds caption, space, amount as current-culture currency and a trailing space;
                // for example "Total: $1,250.00 ".
                sb.Append(this.LoadLocalString("TotalAmountDynamicCaption"));
                sb.Append(space);
                sb.Append(adjustmentAmount.ToString("C"));
                sb.Append(space);
                dynamicGui.SetToDefaultParent();
                result += dynamicGui.AddTextTemplate("ttAdjustmentAmount", "{0}", 500, true, "BulletImage.gif");
                if (result.IsSuccess)
                {
                    dynamicGui.SetParent("ttAdjustmentAmount");
                    result += dynamicGui.AddLabel("lblAdjustmentDetail", sb.ToString());
                }

                // The builder is reused, so it is cleared before the approval-amount text.
                sb.Clear();
                sb.Append(this.LoadLocalString("TotalApprovalAmountDynamicCaption"));
                sb.Append(space);
                sb.Append(approvalAmount.ToString("C"));
                sb.Append(space);
                dynamicGui.SetToDefaultParent();
                result += dynamicGui.AddTextTemplate("ttAdjustmentApprovalAmount", "{0}", 500, true, "BulletImage.gif");
                if (result.IsSuccess)
                {
                    dynamicGui.SetParent("ttAdjustmentApprovalAmount");
                    result += dynamicGui.AddLabel("lblAdjustmentApprovalAmount", sb.ToString());
                }

                string approvalDescription = NullDefault.StringDefault;
                // An empty approval text hides the comments group area; otherwise a blank-line
                // separator and a bulleted label show it.
                result += this.GetAdvancedApprovalText(iAdjustment, out approvalDescription);
                if (result.IsSuccess)
                {
                    if (!approvalDescription.IsNullOrWhitespace())
                    {
                        dynamicGui.SetToDefaultParent();
                        result += dynamicGui.AddTextTemplate("ttSeparator2", "{0}", 500, false);
                        dynamicGui.SetParent("ttSeparator2");
                        result += dynamicGui.AddBlankLine();

                        dynamicGui.SetToDefaultParent();
                        result += dynamicGui.AddTextTemplate("ttApprovalDesc", "{0}", 500, true, "BulletImage.gif");
                        if (result.IsSuccess)
                        {
                            dynamicGui.SetParent("ttApprovalDesc");
                            result += dynamicGui.AddLabel("lblApprovalDesc", approvalDescription);
                        }
                    }
                    else
                    {
                        result += this.SetControlAttribute(COMMENTS_GROUPAREA, "Visible", false);
                    }
                }
            }
            else
            {
                // Reached when state has no chosen adjustment, for example when InitView found no
                // matching entry.
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, this.LoadLocalString("AdjustmentNullRenderPackagedAdjustmentSummaryInfo"));
            }

            return result;
        }

        /// <summary>
        /// Gets the Adjustment collection from State.
        /// </summary>
        private Result GetAdjustments(ref IAdjustmentCollection adjustments)
        {
            Welririx.Core.Result Result = Welririx.Core.Result.Success;

            // Both the null and the type checks must pass; on failure the caller's placeholder
            // collection stays and an error is returned.
            object stateValue = this.GetStateValue(STATE_IADJUSTMENTS);

            if (stateValue != null && stateValue is IAdjustmentCollection)
            {
                adjustments = (IAdjustmentCollection)stateValue;
            }
            else
            {
                // this is a fatal error - we cannot do anything if the Adjustment collection is null.
                Result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, this.LoadLocalString("AdjustmentNullGetAdjustments"));
            }

            return Result;
        }
        #endregion Private methods
    }

    #region UserControlCode

    /// <summary>
    /// Explicit values start at 1, so default(AdjustAccountFormOpenMode), which is 0, matches no
    /// member.
    /// </summary>
    public enum AdjustAccountFormOpenMode
    {
        Add = 1,
        Modify = 2,
        None = 3
    }

    /// <summary>
    /// Each member's int value is the character code of 'A' or 'D'.
    /// </summary>
    public enum AdjustmentType
    {
        AccountAdjustment = 'A',
        DepositAdjustment = 'D'
    }
    /// <summary>
    /// Code-behind for the package user control; InitialLoad finds its PackageGroupArea by ID.
    /// </summary>
    public class DynamicPackageContent : System.Web.UI.UserControl
    {
        protected GroupArea PackageGroupArea;

        private void Page_Load(object sender, EventArgs e)
        {

        }
        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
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
    /// <summary>
    /// Code-behind for the single-adjustment user control; InitialLoad finds its
    /// SingleAdjustmentGroupArea by ID.
    /// </summary>
    public class DynamicSingleAdjustmentContent : System.Web.UI.UserControl
    {
        protected GroupArea SingleAdjustmentGroupArea;

        private void Page_Load(object sender, EventArgs e)
        {

        }
        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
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
    #endregion UserControlCode
}
