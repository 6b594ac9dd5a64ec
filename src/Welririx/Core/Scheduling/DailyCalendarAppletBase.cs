using System;
using System.Data;
using System.Collections.Generic;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Utilities;
using Welririx.Core.Prefs;
using Welririx.Core.Calendar;
using Welririx.Core.Configuration.ScheduleCalendar;
using Welririx.Resources;

namespace Welririx.Core.Scheduling
{
	/// <summary>
	/// Provides common standards for daily tabs.
	/// </summary>
    public class DailyCalendarAppletBase : VisualApplet
	{
        /// <summary>
        /// Provides custom result codes for this ScheduleCalendar.
        /// </summary>
        protected class ResultCodes
        {
            /// <summary>
            /// There is no employee for the current user.
            /// </summary>
            public const long NoEmployeeForCurrentUser = 1L;

            /// <summary>
            /// The zoom key provided for this child applet is incorrect.
            /// </summary>
            public const long BadZoomKey = 2L;

            /// <summary>
            /// The child applet is not available for some reason (such as a bad ID or threading).
            /// </summary>
            public const long UnavailableChildAppletHandler = 3L;
        }

        /// <summary>
        /// Keep this short so that it doesn't interfere with any other float-type state IDs.
        /// </summary>
        /// <valuetype>Welririx.Core.Prefs.AppletPreferences</valuetype>
        private static readonly String m_sPreferencesStateId = "preferences";

        /// <summary>
        /// Keep this short so that it doesn't interfere with any other string[]-type state IDs.
        /// </summary>
        /// <valuetype>System.String[]</valuetype>
        private static readonly String m_sChildAppletIdListStateId = "ChildAppletIds";

        /// <summary>
        /// The ScheduleCalendar component config.
        /// </summary>
        protected static ScheduleCalendarAppletConfig[] m_oChildMonikers;

        /// <summary>
        /// Loads the configured child applet monikers.
        /// </summary>
        static DailyCalendarAppletBase()
        {
            // Runs once per process, so every daily applet shares this moniker order; the index
            // into it is what ties child IDs, item tags and zoom keys together.
            ScheduleCalendarAppletConfigCollection monikers = ServerApplication.ScheduleCalendarConfig.AppletMonikers;
            m_oChildMonikers = new ScheduleCalendarAppletConfig[monikers.Count];
            monikers.CopyTo(m_oChildMonikers, 0);
        }

        /// <summary>
        /// Removes our internal state variables.
        /// </summary>
        protected override void CleanUpStateSettings() 
        {
            // Both state values are cleared so that a later view rebuilds preferences from the
            // user and creates its child applets again.
            this.ClearStateValue(DailyCalendarAppletBase.m_sChildAppletIdListStateId);
            this.ClearStateValue(DailyCalendarAppletBase.m_sPreferencesStateId);
            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Stuffs the user's preferences into our internal state.
        /// </summary>
        /// <valuetype>Welririx.Core.Prefs.AppletPreferences</valuetype>
        protected AppletPreferences m_oPreferences
        {
            get 
            {
                // Preferences are loaded once and cached in applet state; later reads return the
                // cached object, even if the stored copy changes elsewhere.
                AppletPreferences prefs = this.GetStateValue(m_sPreferencesStateId) as AppletPreferences;
                if (prefs == null)
                {
                    prefs = new AppletPreferences(this.CurrentUser, this);
                    this.SaveStateValue(m_sPreferencesStateId, prefs);
                }

                return prefs;
            }
        }

        /// <summary>
        /// Stuffs the child applet ids into our internal state.
        /// </summary>
        /// <valuetype>System.String[]</valuetype>
        protected string[] m_oChildAppletIds
        {
            get { return (string[])GetStateValue(m_sChildAppletIdListStateId); }
            set { SaveStateValue(m_sChildAppletIdListStateId, value); }
        }

        /// <summary>
        /// Shows completed work.
        /// </summary>
        protected bool? ShowCompletedWork
        {
            get 
            {
                AppletPreferences prefs = m_oPreferences;
                // Null when the preference has never been set, so callers must cope with a missing
                // value rather than assume false.
                return prefs["bShowCompleted"] as bool?;
            }

            set 
            {
                AppletPreferences prefs = m_oPreferences;
                // Saves only on a real change, which avoids a write on every postback; setting
                // null over an existing value counts as a change and stores null.
                if (value != prefs["bShowCompleted"] as bool?)
                {
                    prefs["bShowCompleted"] = value;
                    prefs.Save();
                }
            }
        }

        /// <summary>
        /// Shows unassigned work.
        /// </summary>
        protected bool? ShowUnassignedWork
        {
            get 
            {
                AppletPreferences prefs = m_oPreferences;
                return prefs["bShowUnassigned"] as bool?;
            }

            set 
            {
                AppletPreferences prefs = m_oPreferences;
                if (value != prefs["bShowUnassigned"] as bool?)
                {
                    prefs["bShowUnassigned"] = value;
                    prefs.Save();
                }
            }
        }

        /// <summary>
        /// Shows Outlook appointments.
        /// </summary>
        protected bool? ShowOutlookWork
        {
            get 
            {
                AppletPreferences prefs = m_oPreferences;
                return prefs["bShowOutlook"] as bool?;
            }

            set 
            {
                AppletPreferences prefs = m_oPreferences;
                if (value != prefs["bShowOutlook"] as bool?)
                {
                    prefs["bShowOutlook"] = value;
                    prefs.Save();
                }
            }
        }

        /// <summary>
        /// Initializes the Generic applet.
        /// </summary>
        /// <returns>A Result indicating success or failure</returns>
        protected Result Initialize()
        {
            Result result = Result.Success;
            string[] childAppletIds = m_oChildAppletIds;
            // A fresh array has one slot per configured moniker, so slot i always matches
            // m_oChildMonikers[i].
            if (childAppletIds == null || childAppletIds.Length == 0) { childAppletIds = new string[m_oChildMonikers.Length]; }

            for (int i = 0; i < m_oChildMonikers.Length; i++)
            {
                string sLicense = m_oChildMonikers[i].License;
                // Slots that already hold an ID are kept, so calling this again adds only the
                // children that are still missing.
                if (childAppletIds[i] == null)
                {
                    string sMoniker = m_oChildMonikers[i].AppletMoniker;
                    if (InclusionPreferences.Includes(sMoniker))
                    {
                        // An empty or null license means the child needs no license.
                        if (sLicense == null || sLicense == String.Empty || CurrentUser.HasLicense(sLicense))
                        {
                            String sChildAppletId = null;
                            Result fails = AddChildApplet(sMoniker, ref sChildAppletId, null, null, null);
                            if (fails.IsSuccess)
                            {
                                childAppletIds[i] = sChildAppletId;
                            }
                            else
                            {
                                // A failing child leaves its slot null and the loop goes on, so
                                // one bad module does not block the others; all failures are
                                // merged into the result.
                                result += fails;
                            }
                        }
                    }
                    else
                    {
                        // The slot is already null here; excluded monikers simply get no child
                        // applet.
                        childAppletIds[i] = null;
                    }
                }
            }
            m_oChildAppletIds = childAppletIds;

            return result;
        }

        /// <summary>
        /// Zooms to our child.
        /// </summary>
        /// <returns>The result.</returns>
        protected Result OnZoom(string sKey)
        {
            Result result = Result.Success;

            String sChildAppletId = null;
            String sChildMoniker = null;
            String sItemKey = null;
            // The key must have the form "index:itemKey", as written by UpdateDailyGridInternal.
            // For example, "2:WO-17" zooms item WO-17 of the third child.
            result = GetKeyInfo(sKey, out sChildAppletId, out sChildMoniker, out sItemKey);
            if (result.IsSuccess)
            {
                VisualDelegate target = new VisualDelegate(sChildAppletId, sChildMoniker, null, null);
                result = CallChildApplet(target, "OnZoom", new object[] { sItemKey });
            }
            return result;
        }

        /// <summary>
        /// Runs through the children and populates the detail calendar item collection.
        /// </summary>
        /// <param name="showUnassigned">
        /// True if we're to display unassigned work items.
        /// </param>
        protected Result PopulateDetail(DetailCalendarItemCollection oDetailItems, string[] oEmployeeIds, bool showUnassigned)
        {
            Result result = Result.Success;

            CalendarInclusionPreferences prefs = this.InclusionPreferences;

            string[] childAppletIds = m_oChildAppletIds;
            // This assumes Initialize has already run; otherwise the ID array is null and the loop
            // throws.
            for (int i = 0; i < childAppletIds.Length; i++)
            {
                string sChildAppletId = childAppletIds[i];
                string sMoniker = m_oChildMonikers[i].AppletMoniker;
                Result fails = Result.Success;
                // Inclusion is checked again because the preference may have changed since the
                // child was created.
                if (sChildAppletId != null && prefs.Includes(sMoniker))
                {
                    VisualDelegate target = new VisualDelegate(sChildAppletId, sMoniker, null, null);
                    fails += CallChildApplet(target, "GetDetailCalendarItems",
                    oDetailItems, oEmployeeIds, this.ShowCompletedWork, showUnassigned);
                    // Tags each item with its child's index, not its moniker, so the zoom key can
                    // later be resolved back to the child by position.
                    oDetailItems.TagRecentAdditions(i.ToString());
                }
                if (fails.HasFailed) { result += fails; }
            }
            // Sorts before mail-server appointments are added, so those appointments follow the
            // sorted module items instead of being sorted among them.
            oDetailItems.Sort();

            // Appointments are added only if every child succeeded and the preference is
            // explicitly true.
            if (result.IsSuccess && this.ShowOutlookWork != null && (bool)this.ShowOutlookWork)
            {
                result = this.AddOutlookDetailItems(oDetailItems, oEmployeeIds);
            }

            return result;
        }

        /// <summary>
        /// Stuffs the user's include/exclude preferences into our internal state.
        /// </summary>
        protected CalendarInclusionPreferences InclusionPreferences
        {
            get 
            {
                AppletPreferences prefs = m_oPreferences;
                CalendarInclusionPreferences iprefs = prefs["oInclusionPreferences"] as CalendarInclusionPreferences;
                // Creating defaults here does not save them; they are written only through the
                // setter or a later Save.
                if (iprefs == null)
                {
                    iprefs = new CalendarInclusionPreferences();
                    prefs["oInclusionPreferences"] = iprefs;
                }

                return iprefs;
            }
            set
            {
                AppletPreferences prefs = m_oPreferences;
                // The old entry is removed first so that the new value replaces it rather than
                // being merged with it.
                prefs.Remove("oInclusionPreferences");
                prefs["oInclusionPreferences"] = value;
                prefs.Save();
            }
        }

        /// <summary>
        /// Stuffs the user's week preferences into our internal state.
        /// </summary>
        protected WeekSettingPreferences WeekPreferences
        {
            get 
            {
                AppletPreferences prefs = m_oPreferences;
                WeekSettingPreferences iprefs = prefs["WeekPreferences"] as WeekSettingPreferences;
                if (iprefs == null)
                {
                    iprefs = new WeekSettingPreferences();
                    prefs["WeekPreferences"] = iprefs;
                }

                return iprefs;
            }
            set
            {
                AppletPreferences prefs = m_oPreferences;
                prefs.Remove("WeekPreferences");
                prefs["WeekPreferences"] = value;
                prefs.Save();
            }
        }

        /// <summary>
        /// Updates the grid with our calendar items.
        /// </summary>
        protected Result UpdateDailyGridInternal(DateTime dtSelected, string[] oEmployeeIds, GridState oGridState)
        {
            // An unassigned preference that was never set counts as false.
            return UpdateDailyGridInternal(dtSelected, oEmployeeIds, oGridState, ShowUnassignedWork ?? false);
        }

        /// <summary>
        /// Updates the grid with our calendar items.
        /// </summary>
        /// <param name="showUnassigned">
        /// True if we're to display unassigned work items.
        /// </param>
        protected Result UpdateDailyGridInternal(DateTime dtSelected, string[] oEmployeeIds,
            GridState oGridState, bool showUnassigned)
        {
            Result result = Result.Success;

            DateTime bdate = dtSelected;
            // Covers one whole day with an exclusive end. For example, selecting midnight on the
            // 5th takes items starting from 00:00 on the 5th up to, but not including, 00:00 on
            // the 6th.
            DateTime edate = bdate.AddDays(1);

            DetailCalendarItemCollection itemsdetail = new DetailCalendarItemCollection(bdate, edate);

            Result oPopulateResult = PopulateDetail(itemsdetail, oEmployeeIds, showUnassigned);


            DataTable data = new DataTable();
            data.Columns.Add(new DataColumn("colInternalKey", typeof(string)));
            data.Columns.Add(new DataColumn("colBeginTime", typeof(DateTime)));
            data.Columns.Add(new DataColumn("colEndTime", typeof(DateTime)));
            data.Columns.Add(new DataColumn("colEmployee", typeof(string)));
            data.Columns.Add(new DataColumn("colEmployeeName", typeof(string)));
            data.Columns.Add(new DataColumn("colType", typeof(string)));
            data.Columns.Add(new DataColumn("colKey", typeof(string)));
            data.Columns.Add(new DataColumn("colDescription", typeof(string)));
            data.Columns.Add(new DataColumn("colPriority", typeof(string)));
            data.Columns.Add(new DataColumn("colUniqueKey", typeof(int)));
            result = itemsdetail.SetEmployeeNames(CurrentUser);
            if (result.IsSuccess)
            {
                int i = 1;
                foreach (DetailCalendarItem item in itemsdetail)
                {
                    // The moniker here holds the child index from TagRecentAdditions. Mail-server
                    // appointments are never tagged and have a null key, so their zoom key cannot
                    // be parsed into a valid child.
                    string cInternalKey = String.Format("{0}:{1}", item.AppletMoniker, item.Key);
                    data.Rows.Add(new object[] { cInternalKey,
                            item.Start, item.End, item.EmployeeId == " " ? " - - " : item.EmployeeId, item.EmployeeName, item.ItemType,
                            item.VisibleKey, item.DisplayText, item.Priority, i++ });
                }
            }

            // Data is added to the grid even when naming failed; in that case the table has
            // columns but no rows. A module failure from PopulateDetail is kept in the result.
            result = oPopulateResult + result + oGridState.AddData(data);

            return result;
        }

        /// <summary>
        /// Prepares the base grid.
        /// </summary>
        protected void SetupGrid(Grid oGrid, bool bIncludeLinks)
        {
            // Each column must use the same name as a column of the DataTable built in
            // UpdateDailyGridInternal.
            oGrid.SortColumn = "colBeginTime";
            oGrid.EmptyMessage = LoadLocalString("EmptyGridMessage");

            GridColumn oCol;

            // Internal ID
            oCol = new GridColumn("colInternalKey", "colInternalKey");
            oGrid.Columns.Add(oCol);
            oCol.HideAlways = true;

            // Start
            oCol = new GridColumn("colBeginTime", "colBeginTime");
            oGrid.Columns.Add(oCol);
            oCol.DisplayName = LoadLocalString("StartColumnTitle");
            oCol.Format = EditBox.TextFormats.Time;
            oCol.Width = System.Web.UI.WebControls.Unit.Parse("40px");

            // End
            oCol = new GridColumn("colEndTime", "colEndTime");
            oGrid.Columns.Add(oCol);
            oCol.DisplayName = LoadLocalString("EndColumnTitle");
            oCol.Format = EditBox.TextFormats.Time;
            oCol.Width = System.Web.UI.WebControls.Unit.Parse("40px");

            // Employee
            oCol = new GridColumn("colEmployee", "colEmployee");
            oGrid.Columns.Add(oCol);
            oCol.DisplayName = LoadLocalString("EmployeeColumnTitle");
            oCol.Width = System.Web.UI.WebControls.Unit.Parse("100px");

            // Employee Name
            oCol = new GridColumn("colEmployeeName", "colEmployeeName");
            oGrid.Columns.Add(oCol);
            oCol.DisplayName = LoadLocalString("EmployeeNameColumnTitle");
            oCol.Width = System.Web.UI.WebControls.Unit.Parse("100px");

            // Type
            oCol = new GridColumn("colType", "colType");
            oGrid.Columns.Add(oCol);
            oCol.DisplayName = LoadLocalString("TypeColumnTitle");
            oCol.Width = System.Web.UI.WebControls.Unit.Parse("175px");

            // Key
            oCol = new GridColumn("colKey", "colKey");
            oGrid.Columns.Add(oCol);
            oCol.DisplayName = LoadLocalString("KeyColumnTitle");
            if (bIncludeLinks)
            {
                // A zoom passes the hidden "index:itemKey" value to the rule, not the visible key.
                oCol.ZoomColumn = "colInternalKey";
                oCol.ZoomRule = "OnDailyZoom";
            }
            oCol.Width = System.Web.UI.WebControls.Unit.Parse("75px");

            // Description
            oCol = new GridColumn("colDescription", "colDescription");
            oGrid.Columns.Add(oCol);
            oCol.DisplayName = LoadLocalString("DescriptionColumnTitle");

            // priority
            oCol = new GridColumn("colPriority", "colPriority");
            oGrid.Columns.Add(oCol);
            oCol.HideAlways = true;

            // Row counter
            oCol = new GridColumn("colUniqueKey", "colUniqueKey");
            oGrid.Columns.Add(oCol);
            oCol.HideAlways = true;

            // Key column:
            oGrid.KeyColumn = "colUniqueKey";
        }

        /// <summary>
        /// Parses the key passed from a zoom.
        /// </summary>
        protected Result GetKeyInfo(string sKey, out string sChildAppletId, out string sChildAppletMoniker, out string sItemKey)
        {
            Result result = Result.Success;

            sChildAppletMoniker = null;
            sChildAppletId = null;
            sItemKey = null;
            if (sKey != null)
            {
                // Splits only at the first colon, so item keys may contain colons themselves.
                string[] split = sKey.Split(new char[] { ':' }, 2);
                if (split.Length < 2) { result = new Result(this, ResultCodes.BadZoomKey, ResultSeverity.Error, String.Format("Bad key format on zoom: {0}.", sKey)); }
                int childAppletIndex = 0;
                if (result.IsSuccess)
                {
                    try { childAppletIndex = int.Parse(split[0]); }
                    catch (FormatException fmtex) { result = new Result(this, ResultCodes.BadZoomKey, ResultSeverity.Error, String.Format("Bad key format on zoom: {0}.", sKey), fmtex); }
                    // On a parse failure the index stays 0, so the range check below passes and
                    // can overwrite the format error with the result for child 0.
                    sItemKey = split[1];
                    if (childAppletIndex < 0 || childAppletIndex >= m_oChildAppletIds.Length) { result = new Result(this, ResultCodes.UnavailableChildAppletHandler, ResultSeverity.Error, String.Format("Unavailable child applet handler: {0}.", childAppletIndex)); }
                    else
                    {
                        sChildAppletId = m_oChildAppletIds[childAppletIndex];
                        sChildAppletMoniker = m_oChildMonikers[childAppletIndex].AppletMoniker;
                        if (sChildAppletId == null) { result = new Result(this, ResultCodes.UnavailableChildAppletHandler, ResultSeverity.Error, String.Format("Unavailable child applet handler: {0}.", sChildAppletId)); }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves all exchange messages within the time range for the 
        /// certain employees and their associated email, adding them to 
        /// the calendar item collection.
        /// </summary>
        /// <param name="oDetailItems">Collection containing all calendar items</param>
        /// <param name="oEmployeeIds">A list of employee id's to retrieve messages for</param>
        protected Result AddOutlookDetailItems(IDetailCalendarItemCollection oDetailItems, string[] oEmployeeIds)
        {
            Result result = Result.Success;

            Dictionary<String, String> empList;
            IExchangeMessageCollection oExchangeMessages = GetExchangeMessages(oDetailItems.BeginRange,
                oDetailItems.EndRange, oEmployeeIds, out empList);
            string sType = "OutlookAppointment";
            sType = LoadLocalString(sType);

            if (oExchangeMessages != null)
            {
                foreach (IExchangeMessage msg in oExchangeMessages)
                {
                    DateTime endTime = msg.StartDate.AddMinutes(msg.Duration);
                    // Throws if an appointment's recipient address is not among the employees'
                    // addresses; the lookup is exact and case-sensitive.
                    String employeeId = empList[msg.ToAddress];

                    DetailCalendarItem item = new DetailCalendarItem(null, msg.StartDate, endTime,
                        sType, employeeId, msg.Subject);

                    oDetailItems.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves all exchange messages within the summary items' time range for the 
        /// certain employees and their associated email to add to the 
        /// calendar item collection.
        /// </summary>
        /// <param name="oSummaryItems">Collection containing all calendar items</param>
        /// <param name="oEmployeeIds">A list of employee id's to retrieve messages for</param>
        /// <returns>The result.</returns>
        protected Result AddOutlookSummaryItems(ISummaryCalendarItemCollection oSummaryItems, string[] oEmployeeIds)
        {
            Result result = Result.Success;

            string sType = "OutlookAppointmentSummary";

            Dictionary<String, String> empList;
            IExchangeMessageCollection oExchangeMessages = GetExchangeMessages(oSummaryItems.BeginRange,
                oSummaryItems.EndRange, oEmployeeIds, out empList);
            if (oExchangeMessages != null)
            {
                // Counts appointments per calendar day, scanning all messages for each day. A
                // three-day range with two appointments on day two adds one summary item, with
                // count 2, for that day.
                for (DateTime curDate = oSummaryItems.BeginRange; curDate < oSummaryItems.EndRange;
                    curDate = curDate.AddDays(1))
                {
                    int i = 0;
                    foreach(IExchangeMessage msg in oExchangeMessages)
                    {
                        if(msg.StartDate.Date == curDate.Date)
                        {
                            i++;
                        }
                    }

                    if (i > 0)
                    {
                        sType = "OutlookAppointmentSummary";
                        sType = LoadLocalString(sType, i.ToString());

                        oSummaryItems.Add(new SummaryCalendarItem(curDate, sType));
                    }
                }            
            }

            return result;
        }

        /// <summary>
        /// Retrieves all exchange messages for the given employees within the time range.
        /// Additionally, returns a list of the appropriate employee emails for each employee.
        /// </summary>
        /// <param name="startDateTime">Start date to retrieve messages for</param>
        /// <param name="endDateTime">End date to retrieve messages for</param>
        /// <param name="oEmployeeIds">employee ids to retrieve messages for</param>
        /// <param name="empList">a map of the employee id to the employee email address</param>
        private IExchangeMessageCollection GetExchangeMessages(DateTime startDateTime, DateTime endDateTime,
            String[] oEmployeeIds, out Dictionary<String, String> empList)
        {
            IExchangeMessage oMessage = (IExchangeMessage)ServerApplication.NewComponent("Welririx.Resources.ExchangeMessage", this.CurrentUser);
            IExchangeMessageCollection oExchangeMessages = null;

            string empEmails = GetEmailsForEmployees(oEmployeeIds, out empList);

            // When no employee has an email address, the mail server is not queried and null is
            // returned.
            if (empEmails.Length > 0)
            {
                Result result = oMessage.QueryExchangeServerItems(empEmails, startDateTime,
                    endDateTime, ref oExchangeMessages);

                if (result.HasFailed)
                {
                    // Mail-server failures are thrown as exceptions instead of being returned as a
                    // Result, unlike the other steps.
                    throw new ResultException("Unexpected result from Microsoft Exchange Server", result);
                }
            }

            return oExchangeMessages;
        }

        /// <summary>
        /// Given an array of employee ids, searches for the employees, and if an email is associated
        /// with that employee, adds the employee to a semicolon separated list. Additionally, this will
        /// return a map of the email adddress to the employee's id.
        /// </summary>
        /// <param name="oEmployeeIds">the list of employee id's</param>
        /// <param name="empEmails">a map of each employee's email address to their employee id</param>
        /// <returns>a semicolon separated string of employee email addresses</returns>
        private String GetEmailsForEmployees(String[] oEmployeeIds, out Dictionary<String, String> empEmails)
        {
            string empEmailString = "";
            empEmails = new Dictionary<string, string>();

            IEmployee emp = (IEmployee)ServerApplication.NewComponent("Welririx.Resources.Employee", this.CurrentUser);
            foreach (string curEmpId in oEmployeeIds)
            {
                // One employee component is reused for every ID; each Load replaces the previous
                // employee's data.
                emp.EmployeeID = curEmpId;
                Result rst = emp.Load();

                if (rst.HasFailed)
                {
                    throw new ResultException("Error loading employee", rst);
                }

                // An address shared by several employees is mapped only to the first of them, so
                // later employees get no appointments under that address.
                if (emp.Contact.EMailAddress.Length > 0 &&
                        !empEmails.ContainsKey(emp.Contact.EMailAddress))
                {
                    empEmails.Add(emp.Contact.EMailAddress, emp.EmployeeID);
                    if (empEmailString.Length > 0) 
                    {
                        empEmailString = empEmailString
                            + ";" + emp.Contact.EMailAddress;
                    }
                    else
                    {
                        empEmailString = emp.Contact.EMailAddress;
                    }
                }
            }

            return empEmailString;
        }
	}
}
