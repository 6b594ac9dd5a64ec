using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;


using Welririx.Common;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Calendar;
using Welririx.Core.Client;
using Welririx.Core.Data;
using Welririx.Core.Data.Mapping;
using Welririx.Core.Prefs;
using Welririx.Core.Business;
using Welririx.Core.RightsManager;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.GIS;

using Welririx.Resources;

namespace Welririx.Core.Scheduling
{
	public class ScheduleCalendarApplet : DailyCalendarAppletBase
	{
		private static readonly string m_sAllEmployeesStateId = "AllEmployeeKeys";
		private static readonly string m_sAllSubordinatesStateId = "AllSubordinatesKeys";
		private static readonly string m_sDailyGridControlIdStateId = "DailyGridControlId";
		private static readonly string m_sMonthlyCalendarControlIdStateId = "MonthlyCalendarControlId";
		private static readonly string m_sDailyGridDateStateId = "GridDate";
		private static readonly string m_sDateEntryControlIdStateId = "DateEntryControlId";
		private static readonly string m_sNoEmployeeFlagStateId = "NoEmployeeFlag";
		private static readonly string m_WeeklyCalendarId = "weekCalendar";
		private static readonly string m_sCurrentTabStateId = "CurrentSelectedTab";

		/// <summary>
		/// These flags are used as dropdown values alongside employee IDs, so no real employee ID
		/// may equal them.
		/// </summary>
		private static readonly string m_sAllEmployeesFlag = "*";
		private static readonly string m_sAllSubordinatesFlag = "+";
		private static readonly string m_MapId = "mapView";
		private static readonly string m_ShowCompletedId = "cbCompleted";
		private static readonly string m_ShowUnassignedId = "cbUnassigned";
		private static readonly string m_ShowOutlookId = "cbOutlook";

		private enum TabNames
		{
			Month,
			Week,
			Day,
			Map
		}
		private string[] m_oAllEmployeeKeys
		{
			get
			{
				return (string[])GetStateValue(m_sAllEmployeesStateId);
			}
			set
			{
				SaveStateValue(m_sAllEmployeesStateId, value);
			}
		}
		private string[] m_oAllSubordinateKeys
		{
			get
			{
				return (string[])GetStateValue(m_sAllSubordinatesStateId);
			}
			set
			{
				SaveStateValue(m_sAllSubordinatesStateId, value);
			}
		}

		private TabNames CurrentTab
		{
			get
			{
				// The tab is stored as the enum member name and parsed back, so renaming a
				// TabNames member breaks values already held in state. When nothing is stored,
				// Month is saved and returned.
				if (GetStateValue(m_sCurrentTabStateId) != null)
					return (TabNames)Enum.Parse(typeof(TabNames),GetStateValue(m_sCurrentTabStateId)+ "");
				else
				{
					SaveStateValue(m_sCurrentTabStateId, TabNames.Month.ToString());
					return TabNames.Month;
				}
			}
			set
			{
				SaveStateValue(m_sCurrentTabStateId, value.ToString());
			}
		}

		private string m_sDailyGridControlId
		{
			get
			{
				return GetStateValue(m_sDailyGridControlIdStateId) as string;
			}
			set
			{
				SaveStateValue(m_sDailyGridControlIdStateId, value);
			}
		}

		private string m_sDateEntryControlId
		{
			get
			{
				return GetStateValue(m_sDateEntryControlIdStateId) as string;
			}
			set
			{
				SaveStateValue(m_sDateEntryControlIdStateId, value);
			}
		}

		private string m_sMonthlyCalendarControlId
		{
			get
			{
				return GetStateValue(m_sMonthlyCalendarControlIdStateId) as string;
			}
			set
			{
				SaveStateValue(m_sMonthlyCalendarControlIdStateId, value);
			}
		}

		private DateTime m_dtDailyGridDate
		{
			get
			{
				return (DateTime)GetStateValue(m_sDailyGridDateStateId);
			}
			set
			{
				SaveStateValue(m_sDailyGridDateStateId, value);
			}
		}

		private bool m_bNoEmployee
		{
			get
			{
				return (bool)GetStateValue(m_sNoEmployeeFlagStateId);
			}
			set
			{
				SaveStateValue(m_sNoEmployeeFlagStateId, value);
			}
		}


		/// <summary>
		/// Every state key this class saves is cleared here before the base class clears its own
		/// keys.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			ClearStateValue(m_sAllEmployeesStateId);
			ClearStateValue(m_sAllSubordinatesStateId);
			ClearStateValue(m_sDailyGridControlIdStateId);
			ClearStateValue(m_sMonthlyCalendarControlIdStateId);
			ClearStateValue(m_sDailyGridDateStateId);
			ClearStateValue(m_sNoEmployeeFlagStateId);
			ClearStateValue(m_sDateEntryControlIdStateId);
			ClearStateValue(m_sCurrentTabStateId);
			base.CleanUpStateSettings();
		}

		///	<summary>
		///		Set the page to use as a calendar
		///	</summary>
		///	<remarks>
		///	</remarks>
		protected override string PageUrl
		{
			get { return this.PagePath + @"/ScheduleCalendarPage.aspx"; }
		}

		///	<summary>
		///		Reactivate the view after forwarding
		///	</summary>
		///	<remarks>
		///	</remarks>
		public override Result InitView()
		{
			// Initialize runs only when the view page was set.
			Result hr = SetViewPage(PageUrl);
			if (hr.IsSuccess)
			{
				hr = Initialize();
			}
			return hr;
		}

		/// <summary>
		/// Initializes variables and initial settings when the page is rendered for the first time (not on PostBack)
		/// </summary>
		/// <returns></returns>
		protected override Result InitialLoad()
		{
			// m_bNoEmployee unboxes its state value, so it must hold a value before any read.
			// Presetting false guarantees that.
			m_bNoEmployee = false;//preset no employee to false

			// Calendar script files
			Boolean bDebug = Page.IsDebug();
			Page.ScriptMgr.Includes.Add(new ScriptFileReference(ScriptSourceLocator.Path("CALENDAR_CSS", bDebug), "CalendarCSS"));
			Page.ScriptMgr.Includes.Add(new ScriptFileReference(ScriptSourceLocator.Path("CALENDAR", bDebug), "Calendar"));

			if ((CurrentUser.Employee == null) || (CurrentUser.Employee.EmployeeID.Trim() == string.Empty))
			{
				//user has no employee record assigned
				m_bNoEmployee = true;
			}

			Result hr = base.InitialLoad();

			string sPreferredEmployee = null;

			DateTime dtNow = DateTime.Now;
			// NOTE: if you change the number of pages in the tab control, you must change CurrentTab and the if statement
			// for each PostBack type
			TabPane oTabPane;
			if (hr.IsSuccess)
			{
				oTabPane = (TabPane)FindControl("tabPane");
				hr += oTabPane.Pages[0].LoadContent(PagePath + "/MonthlyCalendarPage.ascx");
				hr += oTabPane.Pages[1].LoadContent(PagePath + "/WeeklyCalendarPage.ascx");
				hr += oTabPane.Pages[2].LoadContent(PagePath + "/DailyCalendarPage.ascx");
				if (Welririx.UI.Web.Controls.Map.HasLicense(CurrentUser))
				{
					hr += oTabPane.Pages[3].LoadContent(PagePath + "/MapCalendarPage.ascx");
				}
				else
				{
					// Without a map license the fourth page is removed, leaving only indexes 0 to
					// 2. Any code indexing Pages[3] must follow the same license check.
					oTabPane.Pages.Remove(oTabPane.Pages[3]);
				}
				oTabPane.Current = oTabPane.Pages[0];
				oTabPane.Current.ForceReload = true;
			}

			IEmployee oUserEmpl = null;
			if (!m_bNoEmployee)
			{
				sPreferredEmployee = PreferredEmployeeSelection;

				if (hr.IsSuccess)
				{
					oUserEmpl = CurrentUser.Employee;

					if ((oUserEmpl == null) || (oUserEmpl.EmployeeID.Trim() == string.Empty))
					{
						hr = new Result(this, 1, ResultSeverity.Error, string.Format("The user \"{0}\" has no employee record assigned.", CurrentUser.UserName));
					}
					else
					{
						// The user's own ID is used only when no preference has been stored.
						sPreferredEmployee = (sPreferredEmployee == null) ? oUserEmpl.EmployeeID : sPreferredEmployee;
					}
				}
			}
			IEmployeeCollection oEmpCollection = null;
			if (!m_bNoEmployee)
			{
				if (hr.IsSuccess)
				{
					oEmpCollection = (IEmployeeCollection)NewComponent("Welririx.Resources.EmployeeCollection");
					DBOperativeCollection orderBy = new DBOperativeCollection();
					orderBy.Add(new IDOperativeByCommonID("Resources", "Employee.Contact.Identity.FirstName"));
					orderBy.Add(new IDOperativeByCommonID("Resources", "Employee.Contact.Identity.LastName"));
					orderBy.Add(new IDOperativeByCommonID("Resources", "Employee.Contact.Identity.MiddleName"));
					DBOperativeCollection where = new DBOperativeCollection();
					DBOperativeCollection where2 = new DBOperativeCollection();
					where.Add(new IDOperativeByCommonID("Resources", "Employee.Supervisor", oUserEmpl.EmployeeID));
					// The filter is Supervisor = current user AND (ExpireDate > now OR ExpireDate
					// IS NULL), so only direct, unexpired subordinates are loaded.
					where2.Add(new IDOperativeByCommonID("Resources", "Employee.ExpireDate", Welririx.Core.Data.ComparisonOperator.Greater, DateTime.Now));
					where2.Add(new IDOperativeByCommonID("Resources", "Employee.ExpireDate", Welririx.Core.Data.ComparisonOperator.IsNull, null));
					where.Add(new IDOpNestCollection(where2, Welririx.Core.Data.Concatinator.Or, Welririx.Core.Data.Concatinator.And));
					hr = oEmpCollection.Load(null, where, orderBy, true, true, MappingScope.Deep);
				}

				if (hr.IsSuccess)
				{
					// The current user always sits at index 0 of sEmployees and the subordinates
					// follow in load order, so sEmployees is one longer than sSubordinates. For
					// example, 3 subordinates give sEmployees of length 4 and sSubordinates of
					// length 3. Both sizes assume that enumerating the collection yields exactly
					// GetTotalCount() items.
					string[] sEmployees = new String[oEmpCollection.GetTotalCount() + 1];
					string[] sSubordinates = new String[oEmpCollection.GetTotalCount()];

					sEmployees[0] = oUserEmpl.EmployeeID;
					int i = 0;

					foreach (IEmployee oEmp in oEmpCollection)
					{
						sEmployees[i + 1] = oEmp.EmployeeID;
						sSubordinates[i] = oEmp.EmployeeID;
						i++;
					}
					m_oAllEmployeeKeys = sEmployees;
					m_oAllSubordinateKeys = sSubordinates;

					// The "*" and "+" flags are not employee IDs and are expanded later by
					// GetEmployeeList, so they skip the membership check.
					if ((sPreferredEmployee != m_sAllEmployeesFlag)
						 && (sPreferredEmployee != m_sAllSubordinatesFlag))
					{
						// Preferred employee or "All" not present, set to current employee
						// otherwise it will fail on the bind
						bool employeeFound = false;
						for (int j = 0; j < sEmployees.Length; j++)
						{
							if (sEmployees[j] == sPreferredEmployee)
							{
								employeeFound = true;
								break;
							}
						}

						// A stored preference that is no longer the user or an active subordinate
						// falls back to sEmployees[0], the current user, and the fallback is
						// written back to the preferences.
						if (!employeeFound)
						{
							sPreferredEmployee = sEmployees[0];
							PreferredEmployeeSelection = sPreferredEmployee;
						}
					}
				}
			}

			if (hr.IsSuccess)
			{
				if (oUserEmpl != null)
				{
					DropDownBox ddEmployee = (DropDownBox)FindControl("ddEmployee");

					// Make sure the current user is at the top of this list
					DropDownItem UserItem = new DropDownItem(oUserEmpl.Name,
						oUserEmpl.EmployeeID);

					ddEmployee.Items.Add(UserItem);

					foreach (IEmployee oEmployee in oEmpCollection)
					{
						DropDownItem ddItem = new DropDownItem(oEmployee.Name,
							oEmployee.EmployeeID);
						ddEmployee.Items.Add(ddItem);
					}

					// The "all" entries are offered only when the user has at least one
					// subordinate.
					if (oEmpCollection.Count > 0)
					{
						String sAllEmployeeMenuItem = LoadLocalString("AllEmployeeMenuItem");
						String sAllSubordinatesMenuItem = LoadLocalString("AllSubordinatesMenuItem");
						ddEmployee.Items.Add(new DropDownItem(sAllEmployeeMenuItem, m_sAllEmployeesFlag));
						ddEmployee.Items.Add(new DropDownItem(sAllSubordinatesMenuItem, m_sAllSubordinatesFlag));
					}

					ddEmployee.SelectedValue = sPreferredEmployee;
					// explcitly set this in case of an event trigger: and w/o it, we are not assured of matching
					PreferredEmployeeSelection = sPreferredEmployee;
				}


				if (hr.IsSuccess)
				{
					//Monthly calendar
					string sMonthlyName = GetDecoratedName(@"MonthlyCalendar");
					MonthlyCalendar monthlyCalendar = (MonthlyCalendar)FindControl(sMonthlyName);
					m_sMonthlyCalendarControlId = sMonthlyName;
					monthlyCalendar.InitiallySelectedDate = dtNow;
				}
				if (hr.IsSuccess)
				{
					// Daily grid
					m_sDailyGridControlId = GetDecoratedName(@"gdDaily");
					Grid gridDaily = (Grid)FindControl(m_sDailyGridControlId);
					// m_dtDailyGridDate unboxes its state value, so it must be set before anything
					// reads it.
					m_dtDailyGridDate = dtNow;
					SetupGrid(gridDaily, true);
				}
				if (hr.IsSuccess)
				{
					//Date entry box
					m_sDateEntryControlId = GetDecoratedName(@"ebDateEntry");
				}

				// Initialize filter state of completed work on calendars
				if (hr.IsSuccess)
				{
					// The nullable filters default to false on first load. Unassigned work is
					// forced off, and its checkbox disabled, without the ViewUnassigned right.
					if (ShowCompletedWork == null)
						ShowCompletedWork = false;
					((CheckBox)FindControl(m_ShowCompletedId)).Checked = ShowCompletedWork.Value;

					if (ShowUnassignedWork == null)
						ShowUnassignedWork = false;

					if (!HasRight(RightsGen.ViewUnassigned))
					{
						ShowUnassignedWork = false;
						((CheckBox)FindControl(m_ShowUnassignedId)).Checked = ShowUnassignedWork.Value;
						((CheckBox)FindControl(m_ShowUnassignedId)).Enabled = false;
					}
					else
					{
						((CheckBox)FindControl(m_ShowUnassignedId)).Checked = ShowUnassignedWork.Value;
					}

					// Initialize filter state of outlook work on calendars
					if (ShowOutlookWork == null)
						ShowOutlookWork = false;

					// Outlook work needs the reminders right, an assigned Exchange server license
					// and Exchange enabled in the system configuration. If any one is missing, the
					// filter is forced off and the checkbox hidden.
					if (!HasRight(RightsGen.ViewReminders) ||
						!CurrentUser.HasAssignedServerLicense("Microsoft Exchange") ||
						!ServerApplication.SysConfig.ExchangeEnabled)
					{
						ShowOutlookWork = false;
						((CheckBox)FindControl(m_ShowOutlookId)).Visible = false;
					}
					else
					{
						((CheckBox)FindControl(m_ShowOutlookId)).Checked = ShowOutlookWork.Value;
					}
				}
			}
			return hr;
		}

		#region Event Handlers

		///	<summary>
		///		Sets and gets the selected employee preference
		///	</summary>
		///	<remarks>
		///	</remarks>
		private string PreferredEmployeeSelection
		{
			set
			{
				AppletPreferences oPrefs = m_oPreferences;
				string sPref = oPrefs["sSelectedEmployeeId"] as string;

				// Preferences are saved only when the value actually changes, so repeated
				// assignments with the same value cost no save.
				if (sPref != value)
				{
					oPrefs["sSelectedEmployeeId"] = value;
					oPrefs.Save();
				}
			}
			get
			{
				AppletPreferences oPrefs = m_oPreferences;
				return oPrefs["sSelectedEmployeeId"] as string;
			}
		}

		#region Calendar Logic

		/// <summary>
		/// Maps a dropdown value to the employees to query. "*" gives the current user plus
		/// subordinates, "+" gives subordinates only, null or empty gives an empty array, and any
		/// other value gives just that ID.
		/// </summary>
		private string[] GetEmployeeList(string sEmployeeId)
		{
			string[] sEmployees;
			if (sEmployeeId == m_sAllEmployeesFlag)
			{
				sEmployees = m_oAllEmployeeKeys;
			}
			else if (sEmployeeId == m_sAllSubordinatesFlag)
			{
				sEmployees = m_oAllSubordinateKeys;
			}
			else if ((sEmployeeId == null) || (sEmployeeId == string.Empty))
			{
				sEmployees = new string[] { };
			}
			else
			{
				sEmployees = new string[] { sEmployeeId };
			}
			return sEmployees;
		}

		/// <summary>
		/// Populates the daily grid with the activities of the selected day,
		/// and the selected employee(s)
		/// </summary>
		/// <returns></returns>
		private Result UpdateDailyGridOnPostback()
		{
			// The daily grid follows the monthly calendar's selected date.
			CalendarState oCalState = (CalendarState)GetControlValue(m_sMonthlyCalendarControlId);
			return UpdateDailyGrid(oCalState.Selection, PreferredEmployeeSelection);
		}

		/// <summary>
		/// Resupplies the Monthly Calendar.
		/// </summary>
		/// <returns></returns>
		private Result RepopulateMonthlyCalendarOnPostback()
		{
            CalendarState oCalState = (CalendarState)GetControlValue(m_sMonthlyCalendarControlId);
            return RepopulateMonthlyCalendar(oCalState.BeginDisplayRange,
                oCalState.EndDisplayRange, PreferredEmployeeSelection, true);
		}

		/// <summary>
		/// Repopulates the monthly calendar with the defined time for the pre- and post- overhang days.
		/// </summary>
		/// <param name="dtBegin"></param>
		/// <param name="dtEnd"></param>
		/// <param name="sEmployeeId"></param>
		/// <returns></returns>
		private Result RepopulateMonthlyCalendar(DateTime dtBegin, DateTime dtEnd, string sEmployeeId, bool bClearAllFirst)
		{
			Result hr = Result.Success;
			CmdCalendarPopulate oCalendarPopulateCommand = new CmdCalendarPopulate(m_sMonthlyCalendarControlId, dtBegin, dtEnd);
			oCalendarPopulateCommand.ClearAllFirst = bClearAllFirst;
			hr = PopulateSummary(oCalendarPopulateCommand.Items, sEmployeeId);
			hr += Page.AddCommand(oCalendarPopulateCommand);
			return hr;
		}

		/// <summary>
		/// Repopulates the weekly calendar.
		/// </summary>
		/// <returns></returns>
		private Result RepopulateWeeklyCalendar()
		{
			Result hr = Result.Success;
			hr = SetSettingsOnWeek();

			if (hr.IsSuccess)
			{
				hr += AddEmployeeDataToWeek();
			}

			return hr;
		}

		/// <summary>
		/// Populates the daily grid with the selected day's activities based on the selected employee(s)
		/// </summary>
		/// <param name="dtSelected"></param>
		/// <param name="sEmployeeId"></param>
		/// <returns></returns>
		private Result UpdateDailyGrid(DateTime dtSelected, string sEmployeeId)
		{
			Result hr = Result.Success;
			// Display the grid for the day
			m_dtDailyGridDate = dtSelected;
			string sControlId = m_sDailyGridControlId;
			GridState gridState = GetControlValue(sControlId) as GridState;
			hr += UpdateDailyGridInternal(dtSelected,
				GetEmployeeList(sEmployeeId), gridState);

			SetControlValue(m_sDateEntryControlId, dtSelected);
			return hr;
		}

		/// <summary>
		/// Populates the summary data area (status, inspector, type, count) for the month
		/// </summary>
		/// <param name="oSummaryItems"></param>
		/// <param name="sEmployeeId"></param>
		/// <returns></returns>
		private Result PopulateSummary(ICalendarItemCollection oSummaryItems, string sEmployeeId)
		{
			Result hr = Result.Success;
			string[] sEmployees = GetEmployeeList(sEmployeeId);

			CalendarInclusionPreferences oInclusions = InclusionPreferences; // Get current Inclusion Preferences.

			// m_oChildAppletIds and m_oChildMonikers are parallel arrays indexed together. Null
			// IDs and excluded monikers are skipped, and a failing child is added to hr without
			// stopping the loop.
			for (int iChild = 0; iChild < m_oChildAppletIds.Length; iChild++)
			{
				string sAppletId = m_oChildAppletIds[iChild];
				string sMoniker = m_oChildMonikers[iChild].AppletMoniker;

				Result hrChild = Result.Success;

				if ((sAppletId != null) && (oInclusions.Includes(sMoniker))) // only do this if included and valid.
				{
					VisualDelegate oApplet = new VisualDelegate(sAppletId, sMoniker);
					hrChild += CallChildApplet(oApplet, "GetSummaryCalendarItems",
						new object[] { oSummaryItems, sEmployees, ShowCompletedWork, ShowUnassignedWork });
				}

				if (hrChild.HasFailed)
				{
					hr += hrChild;
				}
			}

			// Outlook summary items are added only when every child succeeded and the Outlook
			// filter is on.
			if (hr.IsSuccess)
			{
                if(ShowOutlookWork.Value)
				hr = AddOutlookSummaryItems(oSummaryItems, sEmployees);
			}

			return hr;
		}

		private Result ShowMapData()
		{
			Result hr = Result.Success;

			string sView = (string)GetControlValue(GetDecoratedName("ddbMapView"));
			CalendarState oState = (CalendarState)GetControlValue( m_sMonthlyCalendarControlId);
			string sEmployeeId = (string)GetControlValue("ddEmployee");
			string[] aEmployee = GetEmployeeList(sEmployeeId);
			hr = PopulateMapWithData(sView, aEmployee, oState);

			return hr;
		}

		/// <param name="sView"></param>
		/// <param name="aEmployee"></param>
		/// <param name="oState"></param>
		/// <returns></returns>
		private Result PopulateMapWithData(string sView, string[] aEmployee, CalendarState oState)
		{
			Result hr = Result.Success;
			List<IComponent> oMapComponents = new List<IComponent>();
			DateTime dtBegin = oState.Selection;
			// The map shows the selected day by default. The "Week" view widens this to seven days
			// from the selection.
			DateTime dtEnd = dtBegin.AddDays(1);

            switch (sView)
            {
                case "Week":
                    GetCurrentWeek(ref dtBegin, ref dtEnd);
                    break;
                default:
                    break;
            }

			DetailCalendarItemCollection detailItems = new DetailCalendarItemCollection(dtBegin, dtEnd);
			hr = PopulateDetail(detailItems, aEmployee, ShowUnassignedWork.Value);

			if ((hr.IsSuccess) && (detailItems != null))
			{
				string sContext = "Core.Scheduling.SchedulingCalendarApplet:ShowWork";
				string sQueryString = string.Empty; // not used to populate map
				MapApplication oApplet = new MapApplication(CurrentUser);
				foreach (Welririx.Core.Calendar.DetailCalendarItem oItem in detailItems)
				{
					if (oItem.MapComponents.Count > 0)
					{
						foreach (Welririx.Core.Business.IComponent oMapComponent in oItem.MapComponents)
						{
							// Only GIS components can be drawn on the map; all other components
							// are dropped.
							if (oMapComponent is Welririx.GISLib.IGISComponent)
								oMapComponents.Add(oMapComponent);
						}
					}
				}

				hr += oApplet.InitMapState(sContext, sQueryString, oMapComponents, true);

				if (hr.IsSuccess)
				{
					// Client markers are cleared before the state is pushed to the map control.
					oApplet.State.ClearClientMarkers();
					if (hr.IsSuccess)
						hr += SetControlValue(m_MapId, oApplet.State);
				}
			}
			return hr;
		}

		private void GetCurrentWeek(ref DateTime dtBegin,ref DateTime dtEnd)
		{
			// dtBegin is left as it is, so the "week" is the seven days starting at the selected
			// date, not a calendar week. For example, a Tuesday at 00:00 gives an end of the
			// following Monday at 23:59:59.999.
			dtEnd = dtBegin.AddDays(7).AddMilliseconds(-1);
		}

		private Result SetSettingsOnWeek()
		{
			Result hr = Result.Success;

			CalendarState oCalState = (CalendarState)GetControlValue( m_sMonthlyCalendarControlId);
			DateTime dtBegin = oCalState.Selection;
			DateTime dtEnd = DateTime.Now;

			GetCurrentWeek(ref dtBegin, ref dtEnd);

			// Only the dates survive from the seven-day range; the times are replaced by the week
			// preferences. For example, a Tuesday selection gives Tuesday at StartTime through the
			// next Monday at EndTime.
			dtBegin = new DateTime( dtBegin.Year, dtBegin.Month, dtBegin.Day, 
				WeekPreferences.StartTime.Hour, WeekPreferences.StartTime.Minute, WeekPreferences.StartTime.Second );
			dtEnd = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day,
				WeekPreferences.EndTime.Hour, WeekPreferences.EndTime.Minute, WeekPreferences.EndTime.Second);

			CmdRefreshWeeklyCalendar oCalendarPopulateCommand = new CmdRefreshWeeklyCalendar(m_WeeklyCalendarId, 
				dtBegin, dtEnd,
				WeekPreferences.WeekdaysOnly,
				WeekPreferences.DefaultDuration,
				ColorTranslator.ToHtml(WeekPreferences.DynamicColor),
				ColorTranslator.ToHtml(WeekPreferences.StaticColor) );

			hr = Page.AddCommand(oCalendarPopulateCommand);

			return hr;
		}

        private Result AddEmployeeDataToWeek()
        {
			Result hr = Result.Success;

			CalendarState oCalState = (CalendarState)GetControlValue( m_sMonthlyCalendarControlId);
			DateTime dtBegin = oCalState.Selection;
			DateTime dtEnd = DateTime.Now;

			GetCurrentWeek(ref dtBegin, ref dtEnd);
			
			string sEmployeeName = (string)GetControlValue("ddEmployee");
			string[] sEmployees = GetEmployeeList(sEmployeeName);

			DetailCalendarItemCollection detailItems = new DetailCalendarItemCollection(dtBegin, dtEnd);
			hr = PopulateDetail(detailItems, sEmployees, ShowUnassignedWork.Value);

			if (hr.IsSuccess)
			{
				// Groups are keyed by employee ID, and the key " " holds unassigned items.
				IDictionary<string, DetailCalendarItemCollection> groups = detailItems.GroupByEmployeeId( CurrentUser );

				hr += AddEmployeesToCalendar(detailItems, sEmployees);

				bool flag = HasRight(RightsGen.ReassignCertificate);

				// Rescheduling is switched off only when the right is missing; otherwise the items
				// keep whatever setting they already have.
				if (flag == false)
				{
					detailItems.SetCanReschedule(flag);
				}

				// Go through each group...if there are any for that employee
				CmdSetTimeOnCalendar calCommand = new CmdSetTimeOnCalendar(m_WeeklyCalendarId);

				// Unassigned employee
				if (ShowUnassignedWork.Value && groups.ContainsKey(" "))
				{
					DetailCalendarItemCollection items = groups[" "];
					calCommand.SetTime("", items);
				}

				foreach (string employeeId in sEmployees)
				{
					if (groups.ContainsKey(employeeId))
					{
						DetailCalendarItemCollection items = groups[employeeId];
						calCommand.SetTime(employeeId, items);
					}
				}

				hr = Page.AddCommand(calCommand);

			}

			return hr;
        }

		private Result AddEmployeesToCalendar(DetailCalendarItemCollection detailItems, string[] sEmployees)
		{
			Result hr = Result.Success;

			// The unassigned column name stays empty unless the user has the ViewUnassigned right
			// and the unassigned filter is on.
			string unassignedName = "";
			
			if (HasRight(RightsGen.ViewUnassigned))
			{
				if (ShowUnassignedWork.Value)
				{
					unassignedName = LoadLocalString("UnassignedWeeklyEmployee");
				}
			}

			bool viewCertificates = false;

			if (HasRight(RightsGen.CertifiedEmployees))
			{
				viewCertificates = true;
			}

			bool bShowLeaveButtons = true;
			if (!HasRight(RightsGen.Leave))
			{
				bShowLeaveButtons = false;
			}

			// Leave button text is left null when no leave type of that kind is configured in the
			// week preferences.
			string sVacationLeaveText = null;
			if (!string.IsNullOrEmpty(WeekPreferences.VacationLeaveType))
			{
				 sVacationLeaveText = LoadLocalString("VacationLeaveText");
			}

			string sSickLeaveText = null;
			if (!string.IsNullOrEmpty(WeekPreferences.SickLeaveType))
			{
				sSickLeaveText = LoadLocalString("SickLeaveText");
			}

			CmdAddEmployeesToCalendar calCommand = new CmdAddEmployeesToCalendar(m_WeeklyCalendarId,
				sEmployees, delegate(string empid) { return detailItems.GetEmployeeName(empid, CurrentUser); },
					unassignedName, viewCertificates, bShowLeaveButtons,
					sVacationLeaveText, sSickLeaveText);

			hr = Page.AddCommand(calCommand);

			return hr;
		}

		#endregion


		private Result RefreshDataForSelectedTab()
		{
			Result hr = Result.Success;

			switch (CurrentTab)
			{
				case TabNames.Month:
					hr += RepopulateMonthlyCalendarOnPostback();
					break;

				case TabNames.Week:
					hr += RepopulateWeeklyCalendar();
					break;

				case TabNames.Day:
					hr += UpdateDailyGridOnPostback();
					break;

                case TabNames.Map:
					hr += ShowMapData();
					break;
			}

			return hr;
		}

		/// <summary>
		/// Handles an update to the filter setting for completed work
		/// </summary>
		/// <returns></returns>
		public Result OnCompletedChanged()
		{
			Result hr = Result.Success;

			ShowCompletedWork = (bool)GetControlValue(m_ShowCompletedId);

			// Refresh data for the selected tab
			hr = RefreshDataForSelectedTab();

			return hr;
		}

		/// <summary>
		/// Handles an update to the filter setting for outlook work
		/// </summary>
		/// <returns></returns>
		public Result OnOutlookChanged()
		{
			Result hr = Result.Success;

			ShowOutlookWork = (bool)GetControlValue(m_ShowOutlookId);

			// Refresh data for the selected tab
			hr = RefreshDataForSelectedTab();

			return hr;
		}

		public Result OnScheduleMove(string key, string employee, DateTime startTime)
		{
			Result hr = Result.Success;
			string sSourceMoniker = null;
			string sSourceItemKey = null;
			string sActionKey = null;

			hr = GetKeyInfo(key, out sSourceMoniker, out sSourceItemKey, out sActionKey);

			if (hr.IsSuccess)
			{
				VisualDelegate oChildApplet = new VisualDelegate(sSourceMoniker, sSourceItemKey);
				// The full DateTime range lets the child return moved items of any date.
				DetailCalendarItemCollection oResults = new DetailCalendarItemCollection(DateTime.MinValue, DateTime.MaxValue);
				hr = CallChildApplet(oChildApplet, "OnRescheduleItem",
					new object[] { sActionKey, employee, startTime, oResults });

				// update on success -and- we actually moved something
				if (hr.IsSuccess && oResults.Items.Count > 0)
				{
					// Without Outlook items, only the affected employee's column is updated, using
					// the employee of the first returned item. sourceId is the child's array index
					// as a string, or null if no moniker matches.
					if (!ShowOutlookWork.Value)
                    {
                        string sourceId = null;
                        for (int i = 0; i < m_oChildAppletIds.Length; i++)
                        {
                            if (m_oChildMonikers[i].AppletMoniker == oChildApplet.Moniker)
                            {
                                sourceId = i.ToString();
                                break;
                            }
                        }

                        oResults.TagRecentAdditions(sourceId);
						DetailCalendarItem item = (DetailCalendarItem)oResults.Items[0];
						// Just update the one that was dropped on
						CmdDragSuccessOnCalendar oCalCommand = new CmdDragSuccessOnCalendar(m_WeeklyCalendarId,
							item.EmployeeId, oResults);
						hr = Page.AddCommand(oCalCommand);
					}
					else // due to complex inclusions and outlook get a full refresh.
						hr = RefreshDataForSelectedTab();
				}
			}
			return hr;
		}

		/// <summary>
		/// Records a full day of sick or vacation leave for the employee on the given day
		/// </summary>
		/// <param name="item">"1" for sick leave, otherwise vacation leave</param>
		/// <param name="employee"></param>
		/// <param name="startTime"></param>
		/// <returns></returns>
		public Result OnAddLeave(string item, string employee, DateTime startTime)
		{
			Result hr = Result.Success;
			IEmployeeLeave oLeave = (IEmployeeLeave)NewComponent("Welririx.Resources.EmployeeLeave");
			oLeave.Employee.EmployeeID = employee;
			// The time of day in startTime is dropped; the leave always spans 00:00:00 to 23:59:59
			// of that date.
			oLeave.LeaveDateTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, 0, 0, 0);
			oLeave.LeaveDateTimeEnd = new DateTime(startTime.Year, startTime.Month, startTime.Day, 23, 59, 59);

			// "1" selects sick leave, and any other value selects vacation leave.
			if (item == "1")
			{
				oLeave.LeaveType.Code = WeekPreferences.SickLeaveType;
			}
			else
			{
				oLeave.LeaveType.Code = WeekPreferences.VacationLeaveType;
			}

			hr = oLeave.AddEmployeeLeaveLaborUsage();
			if (hr.IsSuccess)
			{
				hr = RefreshDataForSelectedTab();
			}
			return hr;
		}

		/// <summary>
		/// Handle unassigned checkbox changed event
		/// </summary>
		/// <returns>Result of the action</returns>
		public Result OnUnassignedChanged()
		{
			ShowUnassignedWork = (bool)GetControlValue(m_ShowUnassignedId);

			// Refresh data for the selected tab
			return RefreshDataForSelectedTab();
		}

		/// <summary>
		/// Update the monthly and weekly views with any new needed data
		/// </summary>
		/// <returns></returns>
		public Result OnNeedsMoreData()
		{
			Result hr;

			// Repopulate the month data with the new needed date range
			CalendarState state = (CalendarState)GetControlValue( m_sMonthlyCalendarControlId);

			CmdCalendarPopulate oCalendarPopulateCommand;

			// A BeginNeededRange of DateTime.MinValue means the client asked for no specific
			// range, so the display range is used instead.
			if (state.BeginNeededRange != DateTime.MinValue)
			{
				// let the client deal with preloading
				oCalendarPopulateCommand = new CmdCalendarPopulate(m_sMonthlyCalendarControlId,
					state.BeginNeededRange, state.EndNeededRange);
			}
			else
			{
				// server offering a buffer if needed. not good as client may be fine.
				oCalendarPopulateCommand = new CmdCalendarPopulate(m_sMonthlyCalendarControlId,
					state.BeginDisplayRange, state.EndDisplayRange);
			}

			string sEmployeeId = (string)GetControlValue("ddEmployee");
			hr = PopulateSummary(oCalendarPopulateCommand.Items, sEmployeeId);
			hr += Page.AddCommand(oCalendarPopulateCommand);

			return hr;
		}

		/// <summary>
		/// Opens the employee viewer for the given employee
		/// </summary>
		/// <param name="employeeId">Employee identifier</param>
		/// <returns></returns>
		public Result ZoomToEmployee(string employeeId)
		{
			Result hr = CallChildApplet("Welririx.Resources.EmployeeViewerApplet", null, employeeId);
			return hr;
		}


		/// <summary>
		/// Handler for the event that an employee has been selected from the button bar dropdowns
		/// </summary>
		/// <returns></returns>
		public Result OnEmployeeSelectionChanged()
		{
			Result hr = Result.Success;

			string sEmployeeId = (string)GetControlValue("ddEmployee");
			PreferredEmployeeSelection = sEmployeeId;

			hr = RefreshDataForSelectedTab();

			return hr;
		}

		/// <summary>
		/// Switches to the daily calendar
		/// </summary>
		/// <returns></returns>
		public Result OnDoubleClickDay()
		{
			return Page.AddCommand(new CmdSetCurrentTab(@"tabPane", @"tabDaily"));
		}

		/// <summary>
		/// Changes to the daily display page and populates with the current employee's daily data
		/// </summary>
		/// <returns></returns>
		public Result OnChangeToDaily()
		{
			// The message box's callback closes the view, but the tab is still switched and
			// refreshed within this call.
			if (m_bNoEmployee)
			{
				OpenMessageBox(LoadLocalString("NoEmployee", CurrentUser.UserName), CloseNoEmployee);
			}

			CurrentTab = TabNames.Day;
			return UpdateDailyGridOnPostback();
		}

		/// <summary>
		/// Changes to the monthly display page and populates the month with the current employee's activities
		/// </summary>
		/// <returns></returns>
		public Result OnChangeToMonthly()
		{
			if (m_bNoEmployee)
			{
				OpenMessageBox(LoadLocalString("NoEmployee", CurrentUser.UserName), CloseNoEmployee);
			}

			CurrentTab = TabNames.Month;
			return RepopulateMonthlyCalendarOnPostback();
		}

		public Result CloseNoEmployee(params object[] vals)
		{
			return this.CloseView();
		}

		public Result OnDateChanged()
		{
			Result hr = Result.Success;

			return hr;
		}

		/// <summary>
		/// Handle change to daily view typically from a calendar item double click.
		/// </summary>
		/// <returns></returns>
		public Result OnDailyZoom(string sKey)
		{
                return OnZoom(sKey);
		}


		/// <summary>
		/// Populates forced for whatever a child tells us needs doing. Date range is content neutral.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		public Result RefreshForChild(params object[] items)
		{
			Result hr = Result.Success;
			CalendarState oCalState = (CalendarState)GetControlValue( m_sMonthlyCalendarControlId);
			// Without a monthly calendar state there is no selection to refresh from, so the call
			// succeeds without doing anything.
			if (oCalState != null)
			{
				hr = RefreshDataForSelectedTab();
			}
			return hr;
		}

		/// <summary>
		/// Opens the options dialog
		/// </summary>
		/// <returns></returns>
		public Result OnOpenSettings()
		{
			return CallChildApplet("Welririx.Core.Scheduling.CalendarOptionsApplet", OnSettingsChanged,
				InclusionPreferences, WeekPreferences);
		}

		/// <summary>
		/// When the settings have been made, do the refresh.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public Result OnSettingsChanged(params object[] parameters)
		{
			Result hr = Result.Success;

			// Nothing is reinitialized or refreshed unless one of the two preference sets reports
			// a change.
			if (InclusionPreferences.HasChanged || WeekPreferences.HasChanged)
			{
				// Assigning each preference to itself runs the property setters before Initialize
				// is called.
				InclusionPreferences = InclusionPreferences;
				WeekPreferences = WeekPreferences;
				// Regular Init calls overwrite all the preferences we just set.. so we must do:		
				hr = Initialize();
				if (hr.IsSuccess)
				{
					hr = RefreshDataForSelectedTab();
				}
			}

			return hr;
		}

		/// <summary>
		/// Updates all calendar contents before printing
		/// </summary>
		/// <param name="sPageName">Name of active Page container</param>
		/// <returns>Action result</returns>
		public override Result DefaultPrintRule(string sPageName)
		{
			// Before printing, all three calendar views are refreshed regardless of the current
			// tab. The map view is not refreshed.
			Result hr = UpdateDailyGridOnPostback();
			hr += RepopulateMonthlyCalendarOnPostback();
			hr += RepopulateWeeklyCalendar();

			if (hr.IsSuccess)
			{
				hr = base.DefaultPrintRule(sPageName);
			}
			return hr;
		}

		public Result RefreshCalendarItems()
		{
			Result hr = Result.Success;

			// This path matches PageUrl.
			hr += SetViewPage(PagePath + "/ScheduleCalendarPage.aspx");

			return hr;
		}

		/// <summary>
		/// Switches to the weekly display
		/// </summary>
		/// <returns></returns>
		public Result OnChangeToWeek()
		{
			CurrentTab = TabNames.Week;
			return RepopulateWeeklyCalendar();
		}

		public Result OnChangeToMap()
		{
			Result hr = Result.Success;
			CurrentTab = TabNames.Map;
			hr += ShowMapData();
			return hr;
		}

		public Result OnChangeMapView()
		{
			Result hr = Result.Success;
			hr += ShowMapData();
			return hr;
		}

		#endregion
	}
}
