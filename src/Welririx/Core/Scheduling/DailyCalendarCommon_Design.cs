using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.Core.Query;
using Welririx.Core.Calendar;
using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Resources;
using Welririx.Utilities;

namespace Welririx.Core.Scheduling
{
    /// <summary>
    /// Prepares the calendar item collection.
    /// </summary>
    public class DetailCalendarItemCollection : IDetailCalendarItemCollection
    {
        /// <summary>
        /// Caches names by employee ID for the lifetime of this collection, so each ID is looked up
        /// in the database once.
        /// </summary>
        private Dictionary<String, String> _existingIds = new Dictionary<String, String>();

        private readonly DateTime m_dtBeginRange;
        private readonly DateTime m_dtEndRange;
        private readonly IList m_oInner;
        private readonly IList m_oAppletIdPendingList;

        /// <summary>
        /// Creates a new instance of this calendar item collection.
        /// </summary>
        public DetailCalendarItemCollection(DateTime dtBeginRange, DateTime dtEndRange)
        {
            m_oAppletIdPendingList = new ArrayList();
            m_oInner = new ArrayList();
            m_dtBeginRange = dtBeginRange;
            m_dtEndRange = dtEndRange;
        }

        /// <summary>
        /// Gets an enumerator these calendar items.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            return this.m_oInner.GetEnumerator();
        }

        /// <summary>
        /// Exposes the raw item list.
        /// </summary>
        public IList Items
        {
            get { return this.m_oInner; }
        }

        /// <summary>
        /// Adds items to this collection.
        /// </summary>
        void IDetailCalendarItemCollection.Add(DetailCalendarItem oItem)
        {
            // Only items starting inside [begin, end) are kept; anything else is dropped without
            // any notice.
            if (oItem.Start >= m_dtBeginRange && oItem.Start < m_dtEndRange)
            {
                this.m_oInner.Add(oItem);
                // Remembers accepted items until the next TagRecentAdditions call, so the caller
                // can tag each child's output right after that child runs.
                m_oAppletIdPendingList.Add(oItem);
            }
        }

        /// <summary>
        /// Tags applets that have added to this collection.
        /// </summary>
        /// <param name="sAppletMoniker">The moniker the caller wants to tag.</param>
        public void TagRecentAdditions(string sAppletMoniker)
        {
            foreach (DetailCalendarItem item in m_oAppletIdPendingList)
            {
                item.AppletMoniker = sAppletMoniker;
            }
            // Clearing here means each item is tagged only once, by the child call that added it.
            m_oAppletIdPendingList.Clear();
        }

        /// <summary>
        /// Prepares a collection of detail calendar items grouped by employee ID.
        /// </summary>
        /// <param name="user">The user retrieving the data.</param>
        /// <returns>
        /// A dictionary of employee IDs and detail calendar item collections.
        /// </returns>
        public IDictionary<string, DetailCalendarItemCollection> GroupByEmployeeId(IAccessUser user)
        {
            Dictionary<string, DetailCalendarItemCollection> oInner = new Dictionary<string, DetailCalendarItemCollection>();

            // Naming is done first, but a failure is raised only after grouping has finished.
            Result finalResult = this.SetEmployeeNames(user);
            foreach (DetailCalendarItem item in m_oInner)
            {
                // Every group gets the same date range as the parent collection.
                if (!oInner.ContainsKey(item.EmployeeId)) { oInner.Add(item.EmployeeId, new DetailCalendarItemCollection(this.BeginRange, this.EndRange)); }
                // Writes straight into the group's inner list, bypassing the range check and the
                // pending list, so group items are never tagged again.
                oInner[item.EmployeeId].m_oInner.Add(item);
            }
            if (finalResult.HasFailed) { throw new ResultException(finalResult); }

            return oInner;
        }
        ///<summary>
        /// Loops over each item and calls the database
        /// </summary>
        public Result SetEmployeeNames(IAccessUser user)
        {
            Result finalResult = Result.Success;
            foreach (DetailCalendarItem item in m_oInner)
            {
                item.EmployeeName = GetEmployeeName(item.EmployeeId, user);
            }

            return finalResult;
        }
        ///<summary>
        /// Call the database or else
        /// </summary>
        public String GetEmployeeName(String employeeId, IAccessUser user)
        {
            // Throws if the employee ID is null, because dictionary keys cannot be null.
            if(_existingIds.ContainsKey(employeeId))
            {
                return _existingIds[employeeId].ToString();
            }

            IEmployee emp = (IEmployee)ServerApplication.NewComponent("Welririx.Resources.Employee", user);
            emp.EmployeeID = employeeId;
            Result result = emp.LoadByKey();

            if (result.HasFailed)
            {
                throw new ResultException("Unable to load employee for resource assignment", result);
            }

            // Caches the name only after a successful load, so a failed lookup is tried again the
            // next time.
            _existingIds.Add(employeeId, emp.Name);

            return _existingIds[employeeId].ToString();
        }
        /// <summary>
        /// The date to begin this range at.
        /// </summary>
        public DateTime BeginRange { get { return m_dtBeginRange; } }

        /// <summary>
        /// The day to end this range before.
        /// </summary>
        public DateTime EndRange { get { return m_dtEndRange; } }

        /// <summary>
        /// Sorts the collection by Priority-Start-Key.
        /// </summary>
        internal void Sort()
        {
            ((ArrayList)m_oInner).Sort();
        }

        public string ListToScript()
        {
            StringBuilder output = new StringBuilder();
            output.Append("{items:[");
            // Starts true so that no comma is written before the first item.
            bool bComma = true;
            foreach (DetailCalendarItem item in m_oInner)
            {
                if (bComma == false) { output.Append(","); }
                bComma = false;
                output.Append("{");
                output.AppendFormat("mon:{0}", JSUtils.Quote(item.AppletMoniker));
                output.AppendFormat(",key:{0}", JSUtils.Quote(item.Key));
                // Uses the server's culture for month names; a client that parses these strings
                // has to accept that format.
                output.AppendFormat(",start:{0}", JSUtils.Quote(item.Start.ToString("MMM dd, yyyy HH:mm:ss")));
                output.AppendFormat(",end:{0}", JSUtils.Quote(item.End.ToString("MMM dd, yyyy HH:mm:ss")));
                output.AppendFormat(",type:{0}", JSUtils.Quote(item.ItemType));
                output.AppendFormat(",display:{0}", JSUtils.Quote(item.DisplayText));
                // Lower-cased so that the output is a script literal, true or false.
                output.AppendFormat(",draggable:{0}", item.CanReschedule.ToString().ToLower());
                output.Append("}");
            }
            output.Append("]}");
            return output.ToString();
        }

        public void SetCanReschedule(bool value)
        {
            foreach (DetailCalendarItem item in m_oInner)
            {
                item.CanReschedule = value;
            }
        }

        public void SetCanReschedule(bool value, string type)
        {
            foreach (DetailCalendarItem item in m_oInner)
            {
                if (item.ItemType == type)
                {
                    item.CanReschedule = value;
                }
            }
        }
    }

    /// <summary>
    /// The daily to-do list applet.
    /// </summary>
    /// <preliminary />
    /// <product>Schedule Calendar (Licensed)</product>
    public class DailyToDoListApplet : DailyCalendarAppletBase, IToDoList
    {
        /// <summary>
        /// Initializes the applet.
        /// </summary>
        public override Result InitView()
        {
            return Initialize();
        }

        #region IToDoList Impl

        /// <summary>
        /// Populates the initial grid.
        /// </summary>
        public Result InitializeToDoListGrid(Grid oGrid, IAccessUser oUser, StringDictionary oParameters)
        {
            this.SetupGrid(oGrid, true);
            // Always shows today for the current user's employee and never includes unassigned
            // work, whatever the stored preference says.
            return this.UpdateDailyGridInternal(DateTime.Now.Date, new string[] { oUser.Employee.EmployeeID }, oGrid.State, false);
        }

        /// <summary>
        /// Handles zoom events.
        /// </summary>
        public Result ZoomToDoListGrid()
        {
            return this.OnOpenInfoViewer(VContext.SourceID);
        }

        /// <summary>
        /// Handles the Open Info Viewer event.
        /// </summary>
        public Result OnOpenInfoViewer(string sGridId)
        {
            GridState oGridState = (GridState)GetControlValue(sGridId);
            // Takes the first selected row and its first cell, which is the hidden "index:itemKey"
            // column set up in SetupGrid.
            String sKey = (String)oGridState.SelectedRows[0].Cells[0].Value;

            return this.OnZoom(sKey);
        }

        /// <summary>
        /// Populates the action menu.
        /// </summary>
        public Result PopulateToDoListActionCommands(MenuCommandCollection oCommands)
        {
            Result result = Result.Success;
            return result;
        }

        /// <summary>
        /// Updates the grid.
        /// </summary>
        public Result UpdateToDoListGrid(string sGridId, GridState oGridState, IAccessUser oUser, StringDictionary oParameters)
        {
            Result result = Result.Success;
            return result;
        }
        
        /// <summary>
        /// Handles the refresh event.
        /// </summary>
        /// <returns>The result.</returns>
        public Result RefreshForChild(params object[] items)
        {
            Result result = Result.Success;
            return result;
        }

        /// <summary>
        /// Handles the OnValidate Event.
        /// </summary>
        /// <returns>The result.</returns>
        public Result OnValidate()
        {
            Result result = Result.Success;
            return result;
        }

        #endregion
    }
}
