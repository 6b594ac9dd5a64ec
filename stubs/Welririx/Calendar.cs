// Stand-in for the platform's calendar: calendar items and the collections that the calendar controls fill.
using System;
using System.Collections.Generic;
using Welririx.Core.Business;

namespace Welririx.Core.Calendar
{
	/// <summary>A child calendar that fills the Schedule Calendar; called by rule name.</summary>
	public interface ICalendarPopulator
	{
	}

	/// <summary>Summary items of a date range.</summary>
	public interface ISummaryCalendarItemCollection
	{
		DateTime BeginRange { get; }
		DateTime EndRange { get; }
		void Add(SummaryCalendarItem oItem);
	}

	/// <summary>Summary items and holidays of a date range.</summary>
	public interface ICalendarItemCollection : ISummaryCalendarItemCollection
	{
		void AddHoliday(SummaryCalendarItem oItem);
	}

	/// <summary>Detail items of a date range.</summary>
	public interface IDetailCalendarItemCollection
	{
		DateTime BeginRange { get; }
		DateTime EndRange { get; }
		void Add(DetailCalendarItem oItem);
	}

	/// <summary>A day's summary text.</summary>
	public class SummaryCalendarItem
	{
		public SummaryCalendarItem(DateTime dtDay, string sText)
		{
			Day = dtDay;
			Text = sText;
		}

		public DateTime Day { get; private set; }
		public string Text { get; private set; }
	}

	/// <summary>Summary items and holidays within a range, for the monthly calendar.</summary>
	public class CalendarItemCollection : ICalendarItemCollection
	{
		public CalendarItemCollection(DateTime dtBegin, DateTime dtEnd)
		{
			BeginRange = dtBegin;
			EndRange = dtEnd;
			Items = new List<SummaryCalendarItem>();
			Holidays = new List<SummaryCalendarItem>();
		}

		public DateTime BeginRange { get; private set; }
		public DateTime EndRange { get; private set; }
		public List<SummaryCalendarItem> Items { get; private set; }
		public List<SummaryCalendarItem> Holidays { get; private set; }

		/// <summary>Keeps the item if its day is in the range.</summary>
		public void Add(SummaryCalendarItem oItem)
		{
			if (oItem.Day >= BeginRange && oItem.Day < EndRange)
			{
				Items.Add(oItem);
			}
		}

		/// <summary>Keeps the holiday if its day is in the range.</summary>
		public void AddHoliday(SummaryCalendarItem oItem)
		{
			if (oItem.Day >= BeginRange && oItem.Day < EndRange)
			{
				Holidays.Add(oItem);
			}
		}
	}

	/// <summary>A calendar item with its times, employee and text; ordered by Priority, Start, then Key.</summary>
	public class DetailCalendarItem : IComparable
	{
		public DetailCalendarItem(string sKey, DateTime dtStart, DateTime dtEnd, string sType, string sEmployeeId, string sText)
			: this(sKey, sKey, dtStart, dtEnd, sType, sEmployeeId, sText)
		{
		}

		public DetailCalendarItem(string sKey, string sVisibleKey, DateTime dtStart, DateTime dtEnd, string sType, string sEmployeeId, string sText)
		{
			Key = sKey;
			VisibleKey = sVisibleKey;
			Start = dtStart;
			End = dtEnd;
			ItemType = sType;
			EmployeeId = sEmployeeId;
			DisplayText = sText;
			CanReschedule = true;
			MapComponents = new List<IComponent>();
		}

		public string Key { get; private set; }
		public string VisibleKey { get; private set; }
		public DateTime Start { get; private set; }
		public DateTime End { get; private set; }
		public string ItemType { get; private set; }
		public string EmployeeId { get; private set; }
		public string DisplayText { get; private set; }
		public int Priority { get; private set; }
		public List<IComponent> MapComponents { get; private set; }
		public string EmployeeName { get; set; }
		public string AppletMoniker { get; set; }
		public bool CanReschedule { get; set; }

		public int CompareTo(object oOther)
		{
			DetailCalendarItem oItem = (DetailCalendarItem)oOther;
			int iOrder = Priority.CompareTo(oItem.Priority);
			if (iOrder == 0)
			{
				iOrder = Start.CompareTo(oItem.Start);
			}
			return iOrder != 0 ? iOrder : string.CompareOrdinal(Key, oItem.Key);
		}
	}
}
