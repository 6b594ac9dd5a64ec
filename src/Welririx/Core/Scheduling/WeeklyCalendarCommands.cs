using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Welririx.Core.Client;
using Welririx.Utilities;

namespace Welririx.Core.Scheduling
{
	/// <summary>
	/// Sets up the weekly calendar: the shown range, weekdays only, the default duration and the colours.
	/// </summary>
	public class CmdRefreshWeeklyCalendar : ClientCommand
	{
		private readonly string m_sScript;

		public CmdRefreshWeeklyCalendar(string sCalendarId, DateTime dtBegin, DateTime dtEnd, bool bWeekdaysOnly,
			int iDuration, string sDynamicColorHtml, string sStaticColorHtml)
			: base(sCalendarId)
		{
			m_sScript = string.Format("{{begin:{0},end:{1},weekdaysOnly:{2},duration:{3},dynamicColor:{4},staticColor:{5}}}",
				JSUtils.Quote(dtBegin.ToString("MMM dd, yyyy HH:mm:ss")), JSUtils.Quote(dtEnd.ToString("MMM dd, yyyy HH:mm:ss")),
				bWeekdaysOnly.ToString().ToLower(), iDuration, JSUtils.Quote(sDynamicColorHtml), JSUtils.Quote(sStaticColorHtml));
		}

		public override string Script
		{
			get { return m_sScript; }
		}
	}

	/// <summary>
	/// Puts each employee's items on the weekly calendar; the empty employee ID is the unassigned row.
	/// </summary>
	public class CmdSetTimeOnCalendar : ClientCommand
	{
		private readonly List<string> m_oEmployees = new List<string>();

		public CmdSetTimeOnCalendar(string sCalendarId)
			: base(sCalendarId)
		{
		}

		/// <summary>
		/// Adds the employee's items.
		/// </summary>
		public void SetTime(string sEmployeeId, DetailCalendarItemCollection oItems)
		{
			m_oEmployees.Add(string.Format("{{emp:{0},data:{1}}}", JSUtils.Quote(sEmployeeId), oItems.ListToScript()));
		}

		public override string Script
		{
			get { return "[" + string.Join(",", m_oEmployees) + "]"; }
		}
	}

	/// <summary>
	/// Redraws the employee's items after a successful drag.
	/// </summary>
	public class CmdDragSuccessOnCalendar : ClientCommand
	{
		private readonly string m_sScript;

		public CmdDragSuccessOnCalendar(string sCalendarId, string sEmployeeId, DetailCalendarItemCollection oItems)
			: base(sCalendarId)
		{
			m_sScript = string.Format("{{emp:{0},data:{1}}}", JSUtils.Quote(sEmployeeId), oItems.ListToScript());
		}

		public override string Script
		{
			get { return m_sScript; }
		}
	}

	/// <summary>
	/// Adds the employees' rows, with their names, to the weekly calendar.
	/// </summary>
	public class CmdAddEmployeesToCalendar : ClientCommand
	{
		private readonly string m_sScript;

		public CmdAddEmployeesToCalendar(string sCalendarId, string[] oEmployeeIds, Func<string, string> oNameOf, string sUnassignedName,
			bool bViewCertificates, bool bShowLeaveButtons, string sVacationLeaveText, string sSickLeaveText)
			: base(sCalendarId)
		{
			m_sScript = string.Format("{{employees:[{0}],unassigned:{1},viewCertificates:{2},leaveButtons:{3},vacation:{4},sick:{5}}}",
				string.Join(",", oEmployeeIds.Select(sId => string.Format("{{id:{0},name:{1}}}", JSUtils.Quote(sId), JSUtils.Quote(oNameOf(sId))))),
				JSUtils.Quote(sUnassignedName), bViewCertificates.ToString().ToLower(), bShowLeaveButtons.ToString().ToLower(),
				JSUtils.Quote(sVacationLeaveText), JSUtils.Quote(sSickLeaveText));
		}

		public override string Script
		{
			get { return m_sScript; }
		}
	}
}
