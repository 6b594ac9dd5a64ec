/*
 * Tests zooming from the daily grid and to an employee, dragging an item to a new time, and adding
 * leave. Each test opens the calendar as "boss", the user with rights. It then checks result
 * codes, the commands sent to the session and the leave records written to the store. xUnit builds
 * a new class instance for each test, so the base constructor reloads the store and leave added
 * here does not carry over.
 */
using System;
using System.Linq;
using System.Xml;
using Welririx.Common;
using Welririx.Core;
using Welririx.Core.Scheduling;
using Xunit;

namespace ScheduleCalendar.Tests
{
	/// <summary>
	/// Jobs 7 to 9: zoom to an item or an employee, drag to reschedule, add leave.
	/// </summary>
	public class ActionTests : CalendarTestBase
	{
		[Fact]
		public void DailyZoomReachesTheItemsChildAndRejectsBadKeys()
		{
			// The selected day is two days after the Monday, which is the store's midweek holiday,
			// so the daily grid has a row to zoom from.
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday.AddDays(2));
			oApplet.OnChangeToDaily();

			Assert.True(oApplet.OnDailyZoom((string)DailyRows(oApplet)[0]["colInternalKey"]).IsSuccess);
			// Code 2 is expected for the malformed keys: "0" has no colon and "x" is not a number.
			// Code 3 is expected for well-formed keys that reach no child.
			Assert.Equal(2L, oApplet.OnDailyZoom("0").Code);
			Assert.Equal(2L, oApplet.OnDailyZoom("x:1").Code);
			Assert.Equal(3L, oApplet.OnDailyZoom("2:1").Code);
			// The test calendar is not included, so it has no child.
			Assert.Equal(3L, oApplet.OnDailyZoom("1:1").Code);
		}

		[Fact]
		public void ZoomToEmployeeShowsTheViewer()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);

			// The viewer command sent names the employee ID and full name. An ID missing from the
			// store, such as E99, must fail.
			Assert.True(oApplet.ZoomToEmployee("E3").IsSuccess);

			Assert.Equal("viewer: employee E3 Amy Baker", m_oSession.Sent.Last());
			Assert.True(oApplet.ZoomToEmployee("E99").HasFailed);
		}

		[Fact]
		public void ScheduleMoveReachesTheChildAndRejectsBadKeys()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);
			oApplet.OnChangeToWeek();
			// Clearing here drops the week view's own commands, so the later empty check sees only
			// what the move sent.
			m_oSession.Sent.Clear();

			// Moving key "0:" succeeds and sends nothing, while a key with no colon fails.
			Assert.True(oApplet.OnScheduleMove("0:", "E2", m_dtMonday.AddHours(10)).IsSuccess);
			Assert.Empty(m_oSession.Sent);
			Assert.True(oApplet.OnScheduleMove("nokey", "E2", m_dtMonday).HasFailed);
		}

		[Fact]
		public void AddLeaveStoresAWholeDayOfThePreferredTypeThenRefreshes()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);
			oApplet.OnChangeToWeek();
			// No leave type is preferred before options are saved, so adding leave fails and no
			// record is stored.
			Assert.True(oApplet.OnAddLeave("1", "E2", m_dtMonday.AddHours(15)).HasFailed);
			Assert.Empty(DataStore.Current.Records("leave"));

			// Setting both leave types and saving puts vacation and sick entries into the
			// employees script.
			CalendarOptionsApplet oOptions = OpenOptions(oApplet);
			oOptions.SetControlValue("ebSickLeaveType", "SICK");
			oOptions.SetControlValue("ebVacationLeaveType", "VAC");
			oOptions.OnSave();
			Assert.Contains("vacation:\"Vacation\",sick:\"Sick\"", Last<CmdAddEmployeesToCalendar>().Script);
			m_oSession.Sent.Clear();

			// Per the expected records, "1" picks the sick type and "0" the vacation type. Each
			// leave covers the whole day, from midnight to 23:59:59, whatever hour is passed. Each
			// successful add sends one weekly refresh, which is why two are counted.
			Assert.True(oApplet.OnAddLeave("1", "E2", m_dtMonday.AddHours(15)).IsSuccess);
			Assert.True(oApplet.OnAddLeave("0", "E3", m_dtMonday).IsSuccess);

			Assert.Equal(new[] { "E2 SICK 2030-06-03T00:00:00 2030-06-03T23:59:59", "E3 VAC 2030-06-03T00:00:00 2030-06-03T23:59:59" },
				DataStore.Current.Records("leave").Select(oLeave => string.Join(" ", new[] { "employee", "type", "start", "end" }.Select(oLeave.GetAttribute))));
			Assert.Equal(2, m_oSession.Sent.OfType<CmdRefreshWeeklyCalendar>().Count());
		}
	}
}
