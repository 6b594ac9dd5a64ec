/*
 * Tests the month, week and day tabs, employee and filter choices, printing and refresh, plus
 * direct checks of item ordering and the item collection's range. Most tests open as "boss" and
 * read back the commands sent or the daily grid's rows. Employee and filter choices are saved as
 * preferences and must show again in a newly opened calendar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Calendar;
using Welririx.Core.Scheduling;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ScheduleCalendar.Tests
{
	/// <summary>
	/// Jobs 2 to 6 and 11: month, week and day views, employee choice, filters, print and refresh.
	/// </summary>
	public class ViewTests : CalendarTestBase
	{
		[Fact]
		public void MonthShowsHolidaysOfTheSixWeeksShownAndOfTheRangeAsked()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);

			oApplet.OnChangeToMonthly();

			CmdCalendarPopulate oCommand = Last<CmdCalendarPopulate>();
			// The month shows six weeks starting on the Sunday before the month's first day, so
			// EndRange is 42 days after BeginRange. Only the midweek holiday falls inside that
			// range; the later one does not.
			Assert.Equal(new DateTime(2030, 5, 26), oCommand.Items.BeginRange);
			Assert.Equal(new DateTime(2030, 7, 7), oCommand.Items.EndRange);
			Assert.Equal(new[] { "Midweek" }, oCommand.Items.Holidays.Select(oItem => oItem.Text));

			((CalendarState)oApplet.GetControlValue("MonthlyCalendar")).Select(new DateTime(2030, 7, 10));
			oApplet.OnNeedsMoreData();

			Assert.Equal(new[] { "Late" }, Last<CmdCalendarPopulate>().Items.Holidays.Select(oItem => oItem.Text));
		}

		[Fact]
		public void WeekSendsSettingsNamesAndItemsDraggableOnlyWithTheRight()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);

			oApplet.OnChangeToWeek();

			// With default settings the week runs from 08:00 on the Monday to 17:00 on the Sunday,
			// weekdays only, with duration 2.
			Assert.Equal("{begin:\"Jun 03, 2030 08:00:00\",end:\"Jun 09, 2030 17:00:00\",weekdaysOnly:true,duration:2,dynamicColor:\"#000088\",staticColor:\"#850609\"}",
				Last<CmdRefreshWeeklyCalendar>().Script);
			Assert.Contains("{id:\"E1\",name:\"Ben Boss\"}", Last<CmdAddEmployeesToCalendar>().Script);
			string sItems = Last<CmdSetTimeOnCalendar>().Script;
			Assert.Contains("emp:\"E1\"", sItems);
			// The holiday item is draggable for "boss", while the clerk check below expects the
			// same item not to be draggable.
			Assert.Contains("display:\"Midweek\",draggable:true", sItems);

			OpenCalendar("clerk", m_dtMonday).OnChangeToWeek();

			Assert.Contains("display:\"Midweek\",draggable:false", Last<CmdSetTimeOnCalendar>().Script);
		}

		[Fact]
		public void DayFillsTheGridWithTheDaysRowsOnly()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday.AddDays(2));

			oApplet.OnChangeToDaily();

			// The selected day is the holiday, so the grid has exactly one row, with key "0:" and
			// starting at midnight.
			Dictionary<string, object> oRow = DailyRows(oApplet).Single();
			Assert.Equal("0:", oRow["colInternalKey"]);
			Assert.Equal(m_dtMonday.AddDays(2), oRow["colBeginTime"]);
			Assert.Equal("Ben Boss", oRow["colEmployeeName"]);
			Assert.Equal("Holiday", oRow["colType"]);
			Assert.Equal("Midweek", oRow["colDescription"]);
			Assert.Equal(m_dtMonday.AddDays(2), oApplet.GetControlValue("ebDateEntry"));

			// The day before a holiday ends before the holiday's midnight.
			((CalendarState)oApplet.GetControlValue("MonthlyCalendar")).Select(m_dtMonday.AddDays(1));
			// The holiday begins at midnight after this day, so this day's grid has no rows.
			oApplet.OnChangeToDaily();
			Assert.Empty(DailyRows(oApplet));

			// A double click on the day switches the tab pane to the daily tab.
			oApplet.OnDoubleClickDay();
			Assert.Equal("CmdSetCurrentTab tabPane \"tabDaily\"", Last<CmdSetCurrentTab>().ToString());
		}

		[Fact]
		public void EmployeeChoiceRefreshesTheTabAndIsKept()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday.AddDays(2));
			oApplet.OnChangeToDaily();

			// "*" gives the user's own employee plus current subordinates, "+" gives only the
			// subordinates, an ID gives that employee alone, and an empty value gives no rows.
			// Since the day is a holiday, each employee shown has one row.
			foreach (KeyValuePair<string, string[]> oChoice in new Dictionary<string, string[]>
			{
				{ "*", new[] { "E1", "E2", "E3", "E4", "E5" } },
				{ "+", new[] { "E2", "E3", "E4", "E5" } },
				{ "E3", new[] { "E3" } },
				{ "", new string[0] }
			})
			{
				oApplet.SetControlValue("ddEmployee", oChoice.Key);
				Assert.True(oApplet.OnEmployeeSelectionChanged().IsSuccess);
				Assert.Equal(oChoice.Value, DailyRows(oApplet).Select(oRow => (string)oRow["colEmployee"]).OrderBy(sId => sId));
			}

			oApplet.SetControlValue("ddEmployee", "+");
			oApplet.OnEmployeeSelectionChanged();
			// The last choice is stored, so a newly opened calendar selects "+".
			Assert.Equal("+", ((DropDownBox)OpenCalendar("boss", m_dtMonday).FindControl("ddEmployee")).SelectedValue);
		}

		[Fact]
		public void FiltersRefreshTheTabAndAreKept()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);
			oApplet.OnChangeToWeek();
			m_oSession.Sent.Clear();

			oApplet.SetControlValue("cbCompleted", true);
			oApplet.OnCompletedChanged();
			oApplet.SetControlValue("cbUnassigned", true);
			oApplet.OnUnassignedChanged();

			// Each filter change refreshes the week once, and the unassigned filter adds an
			// Unassigned entry to the employees script. Both boxes stay checked when the calendar
			// is opened again.
			Assert.Equal(2, m_oSession.Sent.OfType<CmdRefreshWeeklyCalendar>().Count());
			Assert.Contains("unassigned:\"Unassigned\"", Last<CmdAddEmployeesToCalendar>().Script);
			oApplet = OpenCalendar("boss", m_dtMonday);
			Assert.True(((CheckBox)oApplet.FindControl("cbCompleted")).Checked);
			Assert.True(((CheckBox)oApplet.FindControl("cbUnassigned")).Checked);
		}

		[Fact]
		public void PrintRefreshesEveryViewFirstAndRefreshRulesWork()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday.AddDays(2));

			// Printing the daily tab first refreshes the month, week and day, sending one command
			// each, and sends the print request last.
			Assert.True(oApplet.DefaultPrintRule("tabDaily").IsSuccess);

			Assert.Single(DailyRows(oApplet));
			Assert.Single(m_oSession.Sent.OfType<CmdCalendarPopulate>());
			Assert.Single(m_oSession.Sent.OfType<CmdSetTimeOnCalendar>());
			Assert.Equal("print: tabDaily", m_oSession.Sent.Last());

			m_oSession.Sent.Clear();
			Assert.True(oApplet.RefreshForChild().IsSuccess);
			Assert.Single(m_oSession.Sent.OfType<CmdCalendarPopulate>());
			Assert.True(oApplet.RefreshCalendarItems().IsSuccess);
			// After refresh the employee list holds the five employees plus the two "*" and "+"
			// entries.
			Assert.Equal(5, ((DropDownBox)oApplet.FindControl("ddEmployee")).Items.Count - 2);
		}

		[Fact]
		public void ItemsOrderByPriorityThenStartThenKey()
		{
			DetailCalendarItem oLate = new DetailCalendarItem("a", m_dtMonday.AddHours(2), m_dtMonday.AddHours(3), "T", "E1", "");
			DetailCalendarItem oEarlyB = new DetailCalendarItem("b", m_dtMonday.AddHours(1), m_dtMonday.AddHours(3), "T", "E1", "");
			DetailCalendarItem oEarlyA = new DetailCalendarItem("a", m_dtMonday.AddHours(1), m_dtMonday.AddHours(3), "T", "E1", "");
			List<DetailCalendarItem> oItems = new List<DetailCalendarItem> { oLate, oEarlyB, oEarlyA };

			// With equal priority, items sort by start time and then by key: both hour-one items
			// come before the hour-two item, and "a" comes before "b".
			oItems.Sort();

			Assert.Equal(new[] { oEarlyA, oEarlyB, oLate }, oItems);
		}

		[Fact]
		public void CollectionKeepsItsRangeAndTagsOnlyRecentAdditions()
		{
			// The range runs from the Monday to the next midnight. Items starting before the start
			// or exactly at the end are dropped, so the end is exclusive. TagRecentAdditions sets
			// the moniker only on items added since the previous tag.
			DetailCalendarItemCollection oItems = new DetailCalendarItemCollection(m_dtMonday, m_dtMonday.AddDays(1));
			IDetailCalendarItemCollection oTarget = oItems;

			oTarget.Add(new DetailCalendarItem("before", m_dtMonday.AddSeconds(-1), m_dtMonday, "T", "E1", ""));
			oTarget.Add(new DetailCalendarItem("first", m_dtMonday, m_dtMonday, "T", "E1", ""));
			oItems.TagRecentAdditions("0");
			oTarget.Add(new DetailCalendarItem("second", m_dtMonday.AddHours(23), m_dtMonday, "T", "E2", ""));
			oTarget.Add(new DetailCalendarItem("end", m_dtMonday.AddDays(1), m_dtMonday, "T", "E1", ""));
			oItems.TagRecentAdditions("1");

			Assert.Equal(new[] { "first:0", "second:1" }, oItems.Items.Cast<DetailCalendarItem>().Select(oItem => oItem.Key + ":" + oItem.AppletMoniker));
		}
	}
}
