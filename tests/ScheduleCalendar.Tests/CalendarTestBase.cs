/*
 * Shared setup for the calendar tests. The constructor writes an XML store to a fixed temp file
 * and loads it into the static DataStore. The helpers sign a user in, open an applet through a new
 * session, and read back grids and sent commands. Every test uses the same file path and the same
 * global store, and the assembly attribute turns off parallel test runs. Open or OpenCalendar must
 * run before any helper that reads m_oSession.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welririx.Common;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Appletization;
using Welririx.Core.Scheduling;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScheduleCalendar.Tests
{
	/// <summary>
	/// Opens applets as the host does, on a store of the tests' own.
	/// </summary>
	public abstract class CalendarTestBase
	{
		/// <summary>Monday of the week that the tests look at.</summary>
		protected static readonly DateTime m_dtMonday = new DateTime(2030, 6, 3);

		/// <summary>
		/// Holds users, employees with supervisors and expiry dates, holidays, leave codes and
		/// appointments. The third holiday's date is a format placeholder that the constructor
		/// fills with today, which gives the to-do list exactly one item. E6 has already expired,
		/// and E7 supervises no one.
		/// </summary>
		private const string m_sData = @"<data exchangeEnabled='true'>
  <user name='boss' employee='E1' rights='ViewUnassigned ViewReminders CertifiedEmployees Leave ReassignCertificate'/>
  <user name='clerk' employee='E7'/>
  <user name='guest'/>
  <employee id='E1' first='Ben' middle='' last='Boss' email='boss@example.com' supervisor='' expires=''/>
  <employee id='E2' first='Zoe' middle='' last='Adams' email='' supervisor='E1' expires=''/>
  <employee id='E3' first='Amy' middle='' last='Baker' email='amy@example.com' supervisor='E1' expires='2099-01-01'/>
  <employee id='E4' first='Amy' middle='C' last='Adams' email='' supervisor='E1' expires=''/>
  <employee id='E5' first='Amy' middle='A' last='Adams' email='' supervisor='E1' expires=''/>
  <employee id='E6' first='Al' middle='' last='Gone' email='' supervisor='E1' expires='2000-01-01'/>
  <employee id='E7' first='Cal' middle='' last='Clerk' email='' supervisor='' expires=''/>
  <holiday date='2030-06-05' comments='Midweek'/>
  <holiday date='2030-07-20' comments='Late'/>
  <holiday date='{0:yyyy-MM-dd}' comments='Today'/>
  <leaveType code='SICK'/>
  <leaveType code='VAC'/>
  <appointment to='boss@example.com' start='2030-06-04T09:00' minutes='30' subject='Planning'/>
  <appointment to='boss@example.com' start='2030-06-04T13:00' minutes='60' subject='Review'/>
  <appointment to='amy@example.com' start='2030-06-06T10:00' minutes='15' subject='Call'/>
</data>";

		/// <summary>
		/// Replaced on every Open, so after a second open the helpers read the newer session.
		/// </summary>
		protected AppletSession m_oSession;

		protected CalendarTestBase()
		{
			// Every test writes to this same path, so each constructor overwrites the store left
			// by the previous test.
			string sPath = Path.Combine(Path.GetTempPath(), "ScheduleCalendarTests.xml");
			// string.Format fills only the {0:yyyy-MM-dd} placeholder. The XML uses single quotes
			// and contains no other braces, so the rest of the text is unchanged.
			File.WriteAllText(sPath, string.Format(m_sData, DateTime.Today));
			DataStore.Load(sPath);
		}

		/// <summary>Signs the user in and opens the applet as the host does.</summary>
		protected VisualApplet Open(string sUser, string sMoniker)
		{
			IAccessUser oUser;
			// Sign-in must succeed even for "guest", which has no employee record.
			Assert.True(AccessUser.SignIn(sUser, out oUser).IsSuccess);
			m_oSession = new AppletSession(oUser);
			VisualApplet oApplet;
			// The moniker is the applet type's full name, as OpenCalendar and the to-do test pass
			// it.
			Result oResult = m_oSession.Open(sMoniker, out oApplet);
			Assert.True(oResult.IsSuccess, oResult.Message);
			return oApplet;
		}

		/// <summary>Opens the Schedule Calendar with the day selected on the monthly calendar.</summary>
		protected ScheduleCalendarApplet OpenCalendar(string sUser, DateTime dtDay)
		{
			ScheduleCalendarApplet oApplet = (ScheduleCalendarApplet)Open(sUser, typeof(ScheduleCalendarApplet).FullName);
			((CalendarState)oApplet.GetControlValue("MonthlyCalendar")).Select(dtDay);
			// Clears the commands sent while opening and selecting the day, so tests see only what
			// their own actions send.
			m_oSession.Sent.Clear();
			return oApplet;
		}

		protected T Last<T>()
		{
			// Returns the most recent command of type T; Enumerable.Last throws if none was sent.
			return m_oSession.Sent.OfType<T>().Last();
		}

		/// <summary>The daily grid's rows, each as its cells by column.</summary>
		protected List<Dictionary<string, object>> DailyRows(VisualApplet oApplet, string sGridId = "gdDaily")
		{
			// Reads the grid's state keyed by column name, so indexing a column that is not
			// present throws KeyNotFoundException.
			return ((GridState)oApplet.GetControlValue(sGridId)).Rows
				.Select(oRow => oRow.Cells.ToDictionary(oCell => oCell.Column, oCell => oCell.Value)).ToList();
		}

		/// <summary>Includes the test calendar through the options dialog.</summary>
		protected CalendarOptionsApplet OpenOptions(ScheduleCalendarApplet oApplet)
		{
			// Opening settings makes the options applet the session's current applet, which the
			// cast depends on.
			Assert.True(oApplet.OnOpenSettings().IsSuccess);
			return (CalendarOptionsApplet)m_oSession.Current;
		}
	}
}
