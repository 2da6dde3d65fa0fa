/*
 * Searches adjustment-type line item setups for a popup. InitView stores the requested code in
 * state and gives the base search an optional Like filter on Code. InitialLoad then runs
 * PerformSearchOnLoad, which restricts to adjustment-type setups that are currently effective and
 * reuses the stored code. Later searches go through PerformSearch, which reads the effective-only
 * checkbox and the designation drop-down. CleanUpStateSettings removes the stored code.
 */
using System;
using System.Web;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Search;

namespace Welririx.Billing
{
	/// <summary>
	/// Used to search Adjustment Type.  (Line Item Setup).
	/// </summary>
	public class AdjustAccountAdjustmentTypePopupApplet : SearchApplet
	{
		#region Constants
		//Managed Reference
		private const string m_OBJ_LineItemSetup = "LineItemSetup";
		/// <summary>
		/// SetDefaultValues registers this in CompList under the m_OBJ_LineItemSetup ID, which also
		/// prefixes every column name in the filters below.
		/// </summary>
		private const string m_MON_LineItemSetup = "Welririx.Billing.LineItemSetup";
		// State Values
		private const string m_STATE_AdjustmentTypeCode = "AdjustmentTypeCode";
		// Fields
		private const int i_AdjTypeIndicator = (int)LineItemSetupTypeIndicator.Adjustment;
		#endregion

		#region Result Codes
		public struct ResultCodesApplet
		{
			public static long ComponentIsNull;
			public static long ObjectIsNull;
		}
		#endregion
		#region Constructors
		public AdjustAccountAdjustmentTypePopupApplet() : base() {}
		#endregion

		#region AdjustAccountAdjustmentTypePopupApplet Properties
		protected override string PageUrl { get { return PagePath + "/AdjustAccountAdjustmentTypePopup.ascx"; } }
		#endregion

		#region AdjustAccountAdjustmentTypePopupApplet - Overrided Methods
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();

			//Create Managed Component
			if (result.IsSuccess) 
			{
				CompList.Add(m_MON_LineItemSetup, m_OBJ_LineItemSetup);
			}

			return result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(m_STATE_AdjustmentTypeCode);
		}
		#endregion

		#region AdjustAccountAdjustmentTypePopupApplet - Initial methods
		public Result InitView(string sAdjustmentType)
		{
			Result result = Result.Success;

			// Saved even when null or empty, so a later load sees no code and adds no Code filter.
			SaveStateValue(m_STATE_AdjustmentTypeCode, sAdjustmentType);

			DBOperativeCollection dbWhere = new DBOperativeCollection();

			if (sAdjustmentType != null && sAdjustmentType.Length > 0)
			{
				dbWhere.Add(new IDOperativeByCommonID("Billing", m_OBJ_LineItemSetup + ".Code", ComparisonOperator.Like, sAdjustmentType));
				result += base.InitView(true, false, PageUrl, dbWhere);
			}
			else
			{
				result += base.InitView(true, false, PageUrl);
			}


			return result;
		}
		#endregion

		#region AdjustAccountAdjustmentTypePopupApplet - Overriden methods from ParentVisualApplet
		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result += base.InitialLoad();

			if (result.IsSuccess)
			{
				result += PerformSearchOnLoad();
			}

			return result;
		}

		/// <summary>
		/// Declared with new, so it hides the base PerformSearch and only calls made through this
		/// type reach it. It always filters on the adjustment type indicator.
		/// </summary>
		public new Result PerformSearch()
		{
			Result result = Result.Success;

			// The cast assumes the checkbox value comes back as a boxed bool.
			bool bEffectiveOnly = (bool)GetControlValue(GetDecoratedName("ckEffectiveOnly"));
			DBOperativeCollection dbWhere = new DBOperativeCollection();
			dbWhere.Add(new IDOperativeByCommonID("Billing", m_OBJ_LineItemSetup + ".TypeIndicator", ComparisonOperator.Equal, i_AdjTypeIndicator));

			if (bEffectiveOnly)
			{
				BuildEffectiveOnlyWhereClause(ref dbWhere);
			}

			object oDropDownVal = GetControlValueContaining("ddDesignation");
			if ( oDropDownVal != null && dbWhere != null)
			{
				string strDesignation = Converter.CastToString(oDropDownVal);

				// "None" matches setups whose Designation is the literal "None" or is null,
				// grouped as one OR condition and joined to the rest with AND. "All" adds no
				// designation filter. Any other value, e.g. "CR", must match exactly.
				if (strDesignation.Equals("None"))
				{
					DBOperativeCollection dbWhereNone = new DBOperativeCollection();

					dbWhereNone.Add(
						new IDOperativeByCommonID(
						"Billing",
						m_OBJ_LineItemSetup + ".Designation", 
						ComparisonOperator.Equal, 
						strDesignation));

					dbWhereNone.Add(
						new IDOperativeByCommonID(
						"Billing",
						m_OBJ_LineItemSetup + ".Designation", 
						ComparisonOperator.IsNull,
						"null"));

					dbWhere.Add(new IDOpNestCollection(dbWhereNone, Concatinator.Or, Concatinator.And));


				}
				else if (!strDesignation.Equals("All"))
				{
					dbWhere.Add(
						new IDOperativeByCommonID(
						"Billing",
						m_OBJ_LineItemSetup + ".Designation", 
						ComparisonOperator.Equal, 
						strDesignation));
				}
			}
			

			
			result += base.PerformSearch(dbWhere, false);

			return result;
		}

		private Result PerformSearchOnLoad()
		{
			Result result = Result.Success;

			DBOperativeCollection dbWhere = new DBOperativeCollection();
			// Unlike PerformSearch, this first search applies the effective-date window no matter
			// what the checkbox shows.
			BuildEffectiveOnlyWhereClause(ref dbWhere);
			dbWhere.Add(new IDOperativeByCommonID("Billing", m_OBJ_LineItemSetup + ".TypeIndicator", ComparisonOperator.Equal, i_AdjTypeIndicator));	
				
			// The state holds no code when the window was opened without one.
			string strAdjustmentTypeCode = Converter.CastToString(GetStateValue(m_STATE_AdjustmentTypeCode));
			if (strAdjustmentTypeCode != null && strAdjustmentTypeCode.Length > 0)
			{
				// The same Like filter that InitView gave the base search, rebuilt here from state
				// so the load search applies it too.
				dbWhere.Add(new IDOperativeByCommonID("Billing", m_OBJ_LineItemSetup + ".Code", ComparisonOperator.Like, strAdjustmentTypeCode));
			}

			result += base.PerformSearch(dbWhere, true);

			return result;
		}


		#endregion

		#region AdjustAccountAdjustmentTypePopupApplet - Local Methods
		/// <summary>
		/// Adds two AND-joined groups: (EffectiveDate is null or on or before today) and
		/// (ExpireDate is null or after today). A setup that is effective today and expires
		/// tomorrow is included; one that expires today is not.
		/// </summary>
		private void BuildEffectiveOnlyWhereClause(ref DBOperativeCollection dbWhere)
		{
			DBOperativeCollection dbWhereEffective = new DBOperativeCollection();

			dbWhereEffective.Add(new IDOperativeByCommonID("Billing", m_OBJ_LineItemSetup + ".EffectiveDate", ComparisonOperator.IsNull, "null"));
			dbWhereEffective.Add(new IDOperativeByCommonID("Billing", m_OBJ_LineItemSetup + ".EffectiveDate", ComparisonOperator.LessThanEqual, ServerApplication.GetDateToday()));

			dbWhere.Add(new IDOpNestCollection(dbWhereEffective, Concatinator.Or, Concatinator.And));

			DBOperativeCollection dbWhereExpire = new DBOperativeCollection();

			dbWhereExpire.Add(new IDOperativeByCommonID("Billing", m_OBJ_LineItemSetup + ".ExpireDate", ComparisonOperator.IsNull, "null"));
			dbWhereExpire.Add(new IDOperativeByCommonID("Billing", m_OBJ_LineItemSetup + ".ExpireDate", ComparisonOperator.GreaterThan, ServerApplication.GetDateToday()));

			dbWhere.Add(new IDOpNestCollection(dbWhereExpire, Concatinator.Or, Concatinator.And));
		}
		#endregion
	}
}
