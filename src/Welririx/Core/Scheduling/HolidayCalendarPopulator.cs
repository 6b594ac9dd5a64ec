using System;
using Welririx.Core.Appletization;
using Welririx.UI.Base;
using Welririx.UI.Controls;
using Welririx.UI.Web;
using Welririx.Resources;
using Welririx.Core.Calendar;


namespace Welririx.Core.Scheduling
{
    /// <summary>
    /// This class provides the implementation of the ICalendarPopulator interface to populate the Holiday type
    /// into the Calendar.
    ///</summary> 
   public class HolidayCalendarPopulator  : ContainedVisualApplet, ICalendarPopulator
    {
        #region Constructor

        /// <summary>
        /// This is the constructor for the object HolidayCalendarPopulator.
        /// </summary> 
        public HolidayCalendarPopulator()
        {
        }
        #endregion

        #region ICalendarPopulator Interface methods


        /// <summary>
        /// Internal use only. Provides the implementation of the GetSummaryCalendarItems of the ICalendarPopulator interface to populate the Holiday
        /// applets onto the SummaryCalendar.
        /// </summary>
        public Result GetSummaryCalendarItems(ISummaryCalendarItemCollection oItems,
                                              string[] oEmployeeIds, bool showCompleted, bool showUnassigned)
        {
            IHolidayCollection holidays = (IHolidayCollection)NewComponent("Welririx.Resources.HolidayCollection");

            // The end bound is the day after EndRange's date, so holidays on the last visible day
            // are included; this assumes LoadByDateRange treats its end as exclusive.
            Result r = holidays.LoadByDateRange(oItems.BeginRange.Date, oItems.EndRange.Date.AddDays(1));

            // Only collections that also implement ICalendarItemCollection can take holidays; for
            // any other summary collection nothing is added.
            if (oItems is ICalendarItemCollection)
            {
                ICalendarItemCollection iCalenItemCollection = (ICalendarItemCollection)oItems;

                foreach (IHoliday holiday in holidays)
                {
                    SummaryCalendarItem holidayCalendarItem = new SummaryCalendarItem(holiday.HolidayDate,
                                                                                      holiday.Comments);
                    iCalenItemCollection.AddHoliday(holidayCalendarItem);
                }
            }
            // The load result is returned even when nothing was added, so a failed load is
            // reported to the caller while the view still gets no holidays.
            return r;
        }

        /// <summary>
        /// Internal use only. Provides the implementation of the GetDetailCalendarItems of the ICalendarPopulator interface to populate the Holiday 
        /// applets on to the DetailCalendar.
        /// </summary>
        public Result GetDetailCalendarItems(IDetailCalendarItemCollection oItems,
                                             string[] oEmployeeIds, bool showCompleted, bool showUnassigned)
        {
             IHolidayCollection  holidays = (IHolidayCollection)NewComponent("Welririx.Resources.HolidayCollection");
             // The day after EndRange is used as the bound, matching the summary view.
             Result r = holidays.LoadByDateRange(oItems.BeginRange.Date, oItems.EndRange.Date.AddDays(1));

             // The key is overwritten in place by its localized text, so the category shown is the
             // translated name rather than the key itself.
             string strDetailCategory = "HolidayDailyType";
             LoadLocalString(ref strDetailCategory, strDetailCategory, new string[0]);

             foreach (IHoliday holiday in holidays)
             {
                 // Each holiday is repeated for every employee, so with 3 holidays and 4 employees
                 // the detail view gets 12 entries; an empty employee list gives none.
                 foreach (String employeeID in oEmployeeIds)
                 {
                     // Start and end are the same holiday date, making each entry a single day,
                     // and the item key is left empty.
                     DetailCalendarItem holidayCalendarItem = new DetailCalendarItem("", holiday.HolidayDate,
                                                                                      holiday.HolidayDate,  strDetailCategory, employeeID,
                                                                                      holiday.Comments);
                     oItems.Add(holidayCalendarItem);
                 }
             }
             return r;
        }

        /// <summary>
        /// Initializes the view. Nothing needs to be set up for this populator.
        /// </summary>
        public override Result InitView()
        {
            return Result.Success;
        }

        /// <summary>
        /// This method is provided to satisfy the interface ICalendarPopulator provided by the Calendar,
        /// because it is part of the interface. It does nothing, and is not intended to be used.
        /// </summary>
        public Result OnZoom(string sKey)
        {
            return Result.Success;
        }

        /// <summary>
        /// This method is provided to satisfy the interface ICalendarPopulator provided by the Calendar,
        /// because it is part of the interface. It does nothing, and is not intended to be used.
        /// </summary>
        public Result OnRescheduleItem(string key, string empid, System.DateTime startDate, IDetailCalendarItemCollection items)
        {
            return Result.Success;
        }
        
        #endregion
    }
}
