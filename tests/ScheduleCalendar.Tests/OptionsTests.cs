/*
 * Tests the options dialog and the two preference types it edits. Inclusion preferences are a list
 * of applet monikers. Week settings cover hours, weekdays only, duration, colors and leave types.
 * Saving stores both so the next calendar opened reads them back. A failed check shows a message
 * and keeps the dialog current. Cancel returns to the calendar without repopulating the month.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Welririx.Core.Scheduling;
using Welririx.UI.Web.Controls;
using Xunit;

namespace ScheduleCalendar.Tests
{
	/// <summary>
	/// Job 10: the options dialog, and the preferences it changes.
	/// </summary>
	public class OptionsTests : CalendarTestBase
	{
		[Fact]
		public void SavedOptionsAddTheTestCalendarAndReachTheWeekAndTheNextDialog()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);
			CalendarOptionsApplet oOptions = OpenOptions(oApplet);
			// By default the first option is checked, the second is not, and the duration is 2.
			Assert.Equal(new[] { true, false }, new[] { "_Option_0", "_Option_1" }.Select(sId => ((CheckBox)oOptions.FindControl(sId)).Checked));
			Assert.Equal(2, oOptions.GetControlValContaining("ebDuration"));

			// Clear all unticks every option and select all ticks them again. This brings in the
			// second option, whose items then show up in the month.
			oOptions.OnClearAll();
			Assert.False((bool)oOptions.GetControlValContaining("_Option_0"));
			oOptions.OnSelectAll();
			oOptions.SetControlValue("ebStartTime", "09:00");
			oOptions.SetControlValue("ebEndTime", "18:00");
			oOptions.SetControlValue("cbWeekdays", false);
			oOptions.SetControlValue("ebDuration", 3);
			oOptions.SetControlValue("csStatic", ColorTranslator.FromHtml("#123456"));
			oOptions.SetControlValue("ebSickLeaveType", "SICK");
			Assert.True(oOptions.OnSave().IsSuccess);

			Assert.Single(m_oSession.Views);
			// At least one month item must have non-blank text after saving.
			Assert.Contains(m_oSession.Sent.OfType<CmdCalendarPopulate>().Last().Items.Items, oItem => oItem.Text.Trim().Length > 0);
			oApplet.OnChangeToWeek();
			// The week script follows the saved values: 09:00 on the Monday to 18:00 on the
			// Sunday, weekdays only false, duration 3 and the chosen static color. The dynamic
			// color keeps its default.
			Assert.Equal("{begin:\"Jun 03, 2030 09:00:00\",end:\"Jun 09, 2030 18:00:00\",weekdaysOnly:false,duration:3,dynamicColor:\"#000088\",staticColor:\"#123456\"}",
				Last<CmdRefreshWeeklyCalendar>().Script);
			Assert.Contains("Item key ", Last<CmdSetTimeOnCalendar>().Script);

			// A new view reads the preferences back from the store's text.
			oOptions = OpenOptions(OpenCalendar("boss", m_dtMonday));
			// The second option is still checked, the 09:00 start is kept and the sick type is
			// kept, all read back from the store's text.
			Assert.True(((CheckBox)oOptions.FindControl("_Option_1")).Checked);
			Assert.Equal(new TimeSpan(9, 0, 0), ((DateTime)oOptions.GetControlValContaining("ebStartTime")).TimeOfDay);
			Assert.Equal("SICK", oOptions.GetControlValContaining("ebSickLeaveType"));
		}

		/// <summary>
		/// Each case sets one bad field. 07:00 is earlier than the default 08:00 start, and "NONE"
		/// is not a leave code in the store.
		/// </summary>
		[Theory]
		[InlineData("ebStartTime", "soon", "Invalid start time entered")]
		[InlineData("ebEndTime", "later", "Invalid end time entered")]
		[InlineData("ebEndTime", "07:00", "End time must be later than start time")]
		[InlineData("ebVacationLeaveType", "NONE", "Invalid Leave Type")]
		public void BadWeeklySettingsKeepTheWindowOpen(string sId, string sValue, string sMessage)
		{
			CalendarOptionsApplet oOptions = OpenOptions(OpenCalendar("boss", m_dtMonday));
			oOptions.SetControlValue(sId, sValue);

			// OnSave still returns success; the failure appears only as the last message box sent.
			Assert.True(oOptions.OnSave().IsSuccess);

			Assert.Equal("message box: " + sMessage, m_oSession.Sent.Last());
			Assert.Same(oOptions, m_oSession.Current);
		}

		[Fact]
		public void CancelClosesWithoutChanges()
		{
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);
			CalendarOptionsApplet oOptions = OpenOptions(oApplet);
			oOptions.OnSelectAll();

			// Cancel sends no month repopulate, so the select-all done above is never applied.
			Assert.True(oOptions.OnCancel().IsSuccess);

			Assert.Same(oApplet, m_oSession.Current);
			Assert.Empty(m_oSession.Sent.OfType<CmdCalendarPopulate>());
		}

		[Fact]
		public void InclusionListIncludesExcludesAndDropsUnknownMonikers()
		{
			CalendarInclusionPreferences oPreferences = new CalendarInclusionPreferences();
			// A new inclusion list includes nothing.
			Assert.False(oPreferences.Includes("Welririx.Core.Scheduling.CalendarTestApplet"));

			// Monikers are matched without regard to case, so an include written in different case
			// is still found.
			oPreferences.Include("WELRIRIX.Core.Scheduling.CalendarTestApplet");
			oPreferences.Exclude("Welririx.Core.Scheduling.HolidayCalendarPopulator");
			oPreferences.Exclude("Gone.Applet");
			oPreferences.Exclude("A.Applet");

			// The converter's text lists only the three excluded monikers, lowercased, ordered and
			// joined by commas; the included moniker does not appear.
			Assert.True(oPreferences.HasChanged);
			Assert.True(oPreferences.Includes("Welririx.Core.Scheduling.CalendarTestApplet"));
			TypeConverter oConverter = TypeDescriptor.GetConverter(oPreferences);
			Assert.Equal("a.applet,gone.applet,welririx.core.scheduling.holidaycalendarpopulator", oConverter.ConvertToString(oPreferences));

			// Saving the options drops the monikers that no configured applet has.
			ScheduleCalendarApplet oApplet = OpenCalendar("boss", m_dtMonday);
			// The same preferences object is passed into the child, so saving changes it in place.
			// Afterwards only the holiday populator remains, since it is the one moniker a
			// configured applet has.
			Assert.True(oApplet.CallChildApplet(typeof(CalendarOptionsApplet).FullName, null, oPreferences, new WeekSettingPreferences()).IsSuccess);
			((CalendarOptionsApplet)m_oSession.Current).OnSave();
			Assert.Equal("welririx.core.scheduling.holidaycalendarpopulator", oConverter.ConvertToString(oPreferences));
		}

		[Fact]
		public void WeekSettingsRoundTripThroughTheirConverter()
		{
			// The end time is never set, so it reads back as its default of 17:00.
			WeekSettingPreferences oSettings = new WeekSettingPreferences();
			oSettings.WeekdaysOnly = false;
			oSettings.StartTime = DateTime.MinValue.AddHours(7.5);
			oSettings.DefaultDuration = 4;
			oSettings.DynamicColor = Color.FromArgb(1, 2, 3);
			oSettings.VacationLeaveType = "VAC";
			TypeConverter oConverter = TypeDescriptor.GetConverter(oSettings);

			// The round trip is checked by converting the read object back to text and comparing
			// it with the original's text.
			WeekSettingPreferences oRead = (WeekSettingPreferences)oConverter.ConvertFromString(oConverter.ConvertToString(oSettings));

			Assert.Equal(oConverter.ConvertToString(oSettings), oConverter.ConvertToString(oRead));
			Assert.Equal(new TimeSpan(7, 30, 0), oRead.StartTime.TimeOfDay);
			Assert.Equal(new TimeSpan(17, 0, 0), oRead.EndTime.TimeOfDay);
			Assert.Equal("VAC", oRead.VacationLeaveType);
		}
	}
}
