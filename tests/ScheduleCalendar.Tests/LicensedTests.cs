/*
 * Tests the Outlook and map features by calling their handlers directly. Outlook appointments are
 * merged into the day grid and counted per day on the month view. The map state is rebuilt when
 * the view switches between day and week.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Calendar;
using Welririx.Core.Scheduling;
using Welririx.GIS;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ScheduleCalendar.Tests
{
	/// <summary>
	/// Jobs 6 and 12 behind the refused licences: the rules are raised directly.
	/// </summary>
	public class LicensedTests : CalendarTestBase
	{
		[Fact]
		public void OutlookAddsAppointmentsToTheDayAndCountsToTheMonth()
		{
			// The selected day is the one after the Monday, which holds both of E1's appointments,
			// and "*" brings E1 into the employee set.
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday.AddDays(1));
			oApplet.SetControlValue("ddEmployee", "*");
			oApplet.OnEmployeeSelectionChanged();
			oApplet.OnChangeToDaily();
			oApplet.SetControlValue("cbOutlook", true);

			Assert.True(oApplet.OnOutlookChanged().IsSuccess);

			// Each end time is the start plus the minutes: 09:00 plus 30 gives 09:30, and 13:00
			// plus 60 gives 14:00.
			Assert.Equal(new[] { "E1 Outlook appointment Planning 09:30", "E1 Outlook appointment Review 14:00" },
				DailyRows(oApplet).Select(oRow => string.Format("{0} {1} {2} {3:HH:mm}", oRow["colEmployee"], oRow["colType"], oRow["colDescription"], oRow["colEndTime"])));

			oApplet.OnChangeToMonthly();
			// Appointments are grouped by day into one month item each: two on E1's day and one on
			// E3's day two days later.
			Assert.Equal(new[] { "2030-06-04 2 Outlook appointment(s)", "2030-06-06 1 Outlook appointment(s)" },
				Last<CmdCalendarPopulate>().Items.Items.Select(oItem => string.Format("{0:yyyy-MM-dd} {1}", oItem.Day, oItem.Text)));

			// Turning Outlook off repopulates the month with no items at all.
			oApplet.SetControlValue("cbOutlook", false);
			oApplet.OnOutlookChanged();
			Assert.Empty(Last<CmdCalendarPopulate>().Items.Items);
		}

		[Fact]
		public void MapRulesFillTheMapStateForTheDayOrWeek()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);
			// The map control is absent until the map tab is first opened.
			Assert.Null(oApplet.FindControl("mapView"));

			Assert.True(oApplet.OnChangeToMap().IsSuccess);
			MapState oDay = (MapState)oApplet.GetControlValue("mapView");
			oApplet.SetControlValue("ddbMapView", "Week");
			Assert.True(oApplet.OnChangeMapView().IsSuccess);

			MapState oWeek = (MapState)oApplet.GetControlValue("mapView");
			// Switching to week builds a new MapState instance, which has no components or markers
			// with this store.
			Assert.NotSame(oDay, oWeek);
			Assert.Empty(oWeek.Components);
			Assert.Empty(oWeek.ClientMarkers);
		}
	}
}
