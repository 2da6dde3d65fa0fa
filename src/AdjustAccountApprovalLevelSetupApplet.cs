using System;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    #region VisualApplet

	/// <summary>
	/// Applet behind the approval level setup screen; each grid action writes its rows, then
	/// reloads the collection and refreshes the grid so the page always shows the stored state.
	/// </summary>
	public class AdjustAccountApprovalLevelSetupApplet : Welririx.UI.Web.VisualApplet
	{
        /// <summary>
        /// Component id under which the collection is registered in CompList; InitialLoad and
        /// ReloadApprovalLevelsGrid look it up by this same id.
        /// </summary>
        private const string m_OBJ_ApprovalLevelSetupColl = "ApprovalLevelSetupCollection";    
        private const string m_MON_ApprovalLevelSetupColl = "Welririx.Billing.ApprovalLevelSetupCollection";
        private const string m_MON_ApprovalLevelSetup = "Welririx.Billing.ApprovalLevelSetup";

        /// <summary> Constructor </summary>        
		public AdjustAccountApprovalLevelSetupApplet ()
		{
			// do nothing
		}
 
        /// <summary> Internal codes for methods in the applet. </summary>
        public struct ResultCodesApplet
        {
            /// <summary> The component is null. </summary>
            public static long ComponentIsNull = 0L;

            /// <summary> The object is null. </summary>
            public static long ObjectIsNull = 1L;
        }
 
        /// <summary>
        /// Returns the url to the AdjustAccountApprovalLevelSetup.aspx page.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return base.PagePath + "/AdjustAccountApprovalLevelSetup.aspx";
            }
        }

        /// <summary>
        /// Sets the default values for internal properties.
        /// If SetDefaultValues is overridden, then base.SetDefaultValues() should be called within it.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                // Registers the collection before InitialLoad runs, so the GetByID lookups there
                // and in ReloadApprovalLevelsGrid can find it.
                base.CompList.Add(m_MON_ApprovalLevelSetupColl, m_OBJ_ApprovalLevelSetupColl);
            }
            return result;
        }

        /// <summary>
        /// Cleans up the state settings for this applet.
        /// If CleanUpStateSettings is overridden, then base.CleanUpStateSettings() should be called within it.
        /// </summary>
        /// <remarks>
        /// This method is called by ServerApplication.CleanUpAppletStateSettings and by ServerApplication.Stop
        /// </remarks>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
        }
        
        /// <summary>
        /// Initializes the view environment for this applet.  This method is called during InitTabView and 
        /// just before any web page instantiate this applet (when loadLocation is on).
        /// </summary>
        /// <returns>Result object indicating success or failure</returns>
        public override Result InitView()
        {
            Result result = Result.Success;
            result += SetViewPage(PageUrl);

            return result;
        }
        
        /// <summary>
        /// Called during ServerBusiness.InitTabView in order to 
        /// initialize the tab -- populate the tab with some data.
        /// 
        /// Sets the tab title and loads the approval levels
        /// sorted by their order.
        /// </summary>
        /// <returns>Result object indicating success or failure</returns>      
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            result += base.InitialLoad();
            if ( result.IsSuccess )
            {
                result += SetViewTabTitle("Approval Level");
            }
            
            if (result.IsSuccess)
            {
                IApprovalLevelSetupCollection approvalLevelSetupColl = (IApprovalLevelSetupCollection)CompList.GetByID(m_OBJ_ApprovalLevelSetupColl);
                if (approvalLevelSetupColl != null)
                {
                    // The sort must be set before Load, so the grid lists levels by Order
                    // ascending.
                    result += approvalLevelSetupColl.SetOrderBy("Order", OrderByDirection.Asc);
                    if ( result.IsSuccess )
                    {
                        result += approvalLevelSetupColl.Load();
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "ApprovalLevelSetupCollection is null in InitialLoad");
                }
            }

            return result;
        }
        
        /// <summary>
        /// The OnAddApprovalLevelClick method is called whenever the user clicks the add level button on the 
        /// AdjustAccountApprovalLevelSetup.aspx page.
        /// </summary>
        public Result OnAddApprovalLevelClick()
        {
            Result result = Result.Success;
            // One component is reused for every added row; Clear at the start of each pass keeps
            // values from the previous row out of the next insert.
            IApprovalLevelSetup approvalLevelSetup = (IApprovalLevelSetup)NewComponent(m_MON_ApprovalLevelSetup, CurrentUser);
            if (approvalLevelSetup != null)
            {
                object value = GetControlValue("gridApprovalLevel");
                if (value != null)
                {
                    GridState grid = (GridState)value;
                    foreach (GridState.GridRow addRow in grid.AddedRows)
                    {
                        // Set all the values on the Key object (including the key fields):
                        result += approvalLevelSetup.Clear(); // Required: Set component to 'add' state
                        foreach (GridState.GridCell cell in addRow.Cells) // Set property values
                        {
                            // Columns are matched by grid column ID, so renaming a column in the
                            // page silently leaves that property unset.
                            if (cell.Column.ID.Equals("gcName"))
                                approvalLevelSetup.Name = cell.Value.ToString();
                            else if (cell.Column.ID.Equals("gcDescription"))
                                approvalLevelSetup.Description = cell.Value.ToString();
                            else if (cell.Column.ID.Equals("gcOrder"))
                                approvalLevelSetup.Order = Converter.CastToInt(cell.Value);
                        }

                        // Insert row into database
                        result += approvalLevelSetup.Add();
                        // Stops at the first failed insert, so rows after it are not added, while
                        // rows already added stay in the database.
                        if (!result.IsSuccess)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnAddApprovalLevelClick");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "ApprovalLevelSetup is null in OnAddApprovalLevelClick");
            }

            // A duplicate on update or on add is what this screen treats as a duplicate name or
            // order. It is shown to the user and logged, then the result is reset to success so the reload
            // below still runs and the screen does not report an error.
            if (result.Code == BusinessComponent.ResultCodes.DuplicateOnUpdate || result.Code == BusinessComponent.ResultCodes.DuplicateOnAdd)
            {
                result += DisplayMessage("DuplicateNameOrder");
                ServerApplication.LogEntry("OnAddApprovalLevelClick", result);
                result = Result.Success;
            }

            // Reloads even after a failure, so the grid drops unsaved rows and shows what the
            // database actually holds.
            result += ReloadApprovalLevelsGrid();

            return result;
        }

        /// <summary>
        /// The OnChangeApprovalLevelClick method is called whenever the user changes the Approval Level Setup.
        /// 
        /// </summary>
        public Result OnChangeApprovalLevelClick()
        {
            Result result = Result.Success;
            IApprovalLevelSetup approvalLevelSetup = (IApprovalLevelSetup)NewComponent(m_MON_ApprovalLevelSetup, CurrentUser);
            if (approvalLevelSetup != null)
            {
                object value = GetControlValue("gridApprovalLevel");
                if (value != null)
                {
                    GridState grid = (GridState)value;
                    foreach (GridState.GridRow updRow in grid.UpdatedRows)
                    {
                        // Clear must come before the key cell is read, because LoadByKey then
                        // fills in the stored row that the later cells overwrite.
                        result += approvalLevelSetup.Clear(); // Required: Set component to 'add' state
                        foreach (GridState.GridCell cell in updRow.Cells)
                        {
                            if (cell.Column.ID.Equals("gcApprovalLevelSetupKey"))
                            {
                                // This only works if the key column comes before the edited
                                // columns in the row; otherwise LoadByKey would overwrite the new
                                // values with the stored ones.
                                approvalLevelSetup.ApprovalLevelSetupKey = Converter.CastToInt(cell.Value);
                                result += approvalLevelSetup.LoadByKey(); // Required: Get original data from DB
                            }
                            else if (cell.Column.ID.Equals("gcName"))
                                approvalLevelSetup.Name = cell.Value.ToString();
                            else if (cell.Column.ID.Equals("gcDescription"))
                                approvalLevelSetup.Description = cell.Value.ToString();
                            else if (cell.Column.ID.Equals("gcOrder"))
                                approvalLevelSetup.Order = Converter.CastToInt(cell.Value);
                        }

                        // Update the row in the database:
                        if (result.IsSuccess)
                        {
                            // Update is skipped when Clear or LoadByKey failed, so a row whose key
                            // could not be loaded is never written.
                            result += approvalLevelSetup.Update();
                        }

                        if (!result.IsSuccess)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnChangeApprovalLevelClick");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "ApprovalLevelSetup is null in OnChangeApprovalLevelClick");
            }
            
            // Same duplicate handling as in OnAddApprovalLevelClick: show a message, log, reset to
            // success.
            if (result.Code == BusinessComponent.ResultCodes.DuplicateOnUpdate || result.Code == BusinessComponent.ResultCodes.DuplicateOnAdd)
            {
                result += DisplayMessage("DuplicateNameOrder");
                ServerApplication.LogEntry("OnChangeApprovalLevelClick", result);
                result = Result.Success;
            }

            result += ReloadApprovalLevelsGrid();

            return result;
        }
        
        /// <summary>
        /// The OnDeleteApprovalLevelClick method is called whenever the user clicks on the Delete button.
        /// 
        /// </summary>
        public Result OnDeleteApprovalLevelClick()
        {
            Result result = Result.Success;
            IApprovalLevelSetup approvalLevelSetup = (IApprovalLevelSetup)NewComponent(m_MON_ApprovalLevelSetup, CurrentUser);
            if (approvalLevelSetup != null)
            {
                object value = GetControlValue("gridApprovalLevel");
                if (value != null)
                {
                    GridState grid = (GridState)value;
                    // Unlike add and change, a failed LoadByKey or Delete does not stop the loop;
                    // later keys are still tried and their results are combined.
                    foreach (int key in grid.DeletedKeys)
                    {
                        result += approvalLevelSetup.Clear(); // Required: Set component to 'add' state
                        if (!result.IsSuccess)
                        {
                            break;
                        }
                        // A key of 0 or less has no database row, so there is nothing to delete
                        // for it.
                        if (key > 0) // "Deleting" newly added rows (not any more) will default the key to -1
                        {
                            approvalLevelSetup.ApprovalLevelSetupKey = key; // Set the primary key
                            result += approvalLevelSetup.LoadByKey(); // Required: Get original data from DB
                            if (result.IsSuccess)
                            {
                                result += approvalLevelSetup.Delete();
                            }
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnDeleteApprovalLevelClick");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "ApprovalLevelSetup is null in OnDeleteApprovalLevelClick");
            }
            
            // No duplicate-code handling here; any delete failure is returned together with the
            // reload result.
            result += ReloadApprovalLevelsGrid(); // Refresh the grid
            return result;
        }

        /// <summary>
        /// Re-loads the ApprovalLevelSetupCollection and displays the values in the grid.
        /// </summary>
        private Result ReloadApprovalLevelsGrid()
        {
            Result result = Result.Success;

            IApprovalLevelSetupCollection approvalLevelSetupColl = (IApprovalLevelSetupCollection)CompList.GetByID(m_OBJ_ApprovalLevelSetupColl);
            if (approvalLevelSetupColl != null)
            {
                result += approvalLevelSetupColl.SetOrderBy("Order", OrderByDirection.Asc);
                if ( result.IsSuccess )
                {
                    result += approvalLevelSetupColl.Load();
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "ApprovalLevelSetupCollection is null in ReloadApprovalLevelsGrid");
            }

            // The grid is refreshed only if the collection reloaded, so a failed load does not
            // clear the grid to an empty list.
            if (result.IsSuccess)
            {
                object value = GetControlValue("gridApprovalLevel");
                if (value != null)
                {
                    GridState grid = (GridState)value;
                    result += grid.Refresh(true); // Setting 'true' to clear the current grid.
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in ReloadApprovalLevelsGrid");
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the local string for the given message id and
        /// displays it in a message box.
        /// </summary>
        private Result DisplayMessage(string sMsgID)
        {
            Result result = Result.Success;
            string sMsg = null;

            // If there is no string table or no text for the id, no message box opens and the
            // result stays successful, so callers carry on.
            if (ServerApplication.Strings != null)
            {
                result += ServerApplication.Strings.LoadLocalString(ref sMsg, this, sMsgID);
            }
            if (result.IsSuccess &&
                sMsg != null && sMsg.Length > 0 )
            {
                result += OpenMessageBox(sMsg);
            }

            return result;
        }
    }

    #endregion

}
