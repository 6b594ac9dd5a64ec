/*
 * Tests what the calendar shows on opening for three users: "boss" has rights and subordinates,
 * "clerk" has neither, and "guest" has no employee record.
 */
using System;
using System.Linq;
using Welririx.Core.Scheduling;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ScheduleCalendar.Tests
{
	/// <summary>
	/// Job 1: opening the Schedule Calendar.
	/// </summary>
	public class OpeningTests : CalendarTestBase
	{
		[Fact]
		public void OpenListsEmployeesTabsAndFilters()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);

			Assert.Equal("Schedule Calendar", oApplet.Page.HeaderTitle);
			TabPane oTabs = (TabPane)oApplet.FindControl("tabPane");
			Assert.Equal(new[] { "tabMonthly", "tabWeekly", "tabDaily" }, oTabs.Controls.OfType<TabPage>().Select(oPage => oPage.ID));
			DropDownBox oEmployees = (DropDownBox)oApplet.FindControl("ddEmployee");
			// Own employee first, then current subordinates by first, last and middle name, the expired one left out.
			Assert.Equal(new[] { "E1", "E5", "E4", "E3", "E2", "*", "+" }, oEmployees.Items.Select(oItem => oItem.Value));
			// Positions 0, 1 and 5 are the user's own employee, the first subordinate and the "*"
			// entry. An empty middle name leaves a single space between first and last name.
			Assert.Equal(new[] { "Ben Boss", "Amy A Adams", "All employees" }, oEmployees.Items.Where((oItem, i) => i == 0 || i == 1 || i == 5).Select(oItem => oItem.Text));
			Assert.Equal("E1", oEmployees.SelectedValue);
			// The unassigned filter is enabled for "boss"; the clerk test expects it disabled.
			Assert.True(((CheckBox)oApplet.FindControl("cbUnassigned")).Enabled);
			Assert.False(((CheckBox)oApplet.FindControl("cbOutlook")).Visible);
			Grid oGrid = (Grid)oApplet.FindControl("gdDaily");
			// Columns with HideAlways set are left out of the check.
			Assert.Equal(new[] { "Start", "End", "Employee", "Name", "Type", "Key", "Description" },
				oGrid.Columns.Where(oColumn => !oColumn.HideAlways).Select(oColumn => oColumn.DisplayName));
		}

		[Fact]
		public void UserWithoutRightOrSubordinatesGetsDisabledUnassignedAndNoAllEntries()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("clerk", m_dtMonday);

			// With no subordinates the list holds only the user's own employee, with no "*" or "+"
			// entry.
			Assert.Equal(new[] { "E7" }, ((DropDownBox)oApplet.FindControl("ddEmployee")).Items.Select(oItem => oItem.Value));
			Assert.False(((CheckBox)oApplet.FindControl("cbUnassigned")).Enabled);
		}

		[Fact]
		public void UserWithoutEmployeeIsToldAndTheViewClosesOnOk()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("guest", m_dtMonday);

			// Showing a tab sends a message box that quotes the user name. Closing it with OK
			// leaves the session with no views.
			oApplet.OnChangeToMonthly();

			Assert.Contains(m_oSession.Sent.OfType<string>(), sSent => sSent.StartsWith("message box:") && sSent.Contains("\"guest\""));
			Assert.True(m_oSession.CloseMessageBox().IsSuccess);
			Assert.Empty(m_oSession.Views);
		}
	}
}
