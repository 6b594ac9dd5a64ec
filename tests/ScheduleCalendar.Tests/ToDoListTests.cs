/*
 * Tests the daily to-do list applet on its own. The test builds a grid, adds it to the page and
 * passes it in, the way the platform's to-do list would.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Welririx.Core.Scheduling;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ScheduleCalendar.Tests
{
	/// <summary>
	/// Job 13: the daily to-do list, as the platform's to-do list calls it.
	/// </summary>
	public class ToDoListTests : CalendarTestBase
	{
		[Fact]
		public void ToDoListShowsTodaysItemsAndZoomsToTheSelectedRow()
		{
			DailyToDoListApplet oApplet = (DailyToDoListApplet)Open("boss", typeof(DailyToDoListApplet).FullName);
			Grid oGrid = new Grid();
			oGrid.ID = "gdToDo";
			oApplet.Page.Controls.Add(oGrid);

			Assert.True(oApplet.InitializeToDoListGrid(oGrid, m_oSession.User, new StringDictionary()).IsSuccess);

			// Only the holiday dated today appears, listed under E1.
			Assert.Equal(new[] { "E1 Today" }, DailyRows(oApplet, "gdToDo").Select(oRow => oRow["colEmployee"] + " " + oRow["colDescription"]));
			oApplet.VContext.SourceID = "gdToDo";
			// SourceID names the grid that zoom reads. With no row selected zoom throws
			// ArgumentOutOfRangeException; once the first row is selected it succeeds.
			Assert.Throws<ArgumentOutOfRangeException>(() => oApplet.ZoomToDoListGrid());
			oGrid.State.Rows[0].Selected = true;
			Assert.True(oApplet.ZoomToDoListGrid().IsSuccess);
		}
	}
}
