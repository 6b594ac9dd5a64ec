/*
 * Supplies made-up calendar items for testing through ICalendarPopulator. Summary items are random
 * text for each day, and detail items are one-hour entries per employee at fixed 47-minute steps.
 * The remaining methods do nothing and report success.
 */
using System;

using Welririx.Core.Calendar;
using Welririx.Core.Scheduling;
using Welririx.UI.Web;


namespace Welririx.Core.Scheduling
{
	public class CalendarTestApplet: ContainedVisualApplet, ICalendarPopulator
	{
		/// <summary>
		/// One static generator is shared by every instance, so successive calls continue one
		/// random sequence.
		/// </summary>
		static Random Random = new Random();

		
		//____________________________________________________________________________
		public CalendarTestApplet()
			: base()
		{ }


		
		//____________________________________________________________________________
		public Result GetSummaryCalendarItems( ISummaryCalendarItemCollection oItems, string[] oEmployeeIds, bool showCompleted, bool showUnassigned )
		{
			for ( DateTime dt = oItems.BeginRange; dt < oItems.EndRange; dt = dt.AddDays( 1 ) )
			{
				// Each day from BeginRange up to but not including EndRange gets 1 to 7 items, as
				// Random.Next(7) gives 0 to 6 and the loop runs down to 0.
				for ( int i = Random.Next( 7 ); i >= 0; i-- )
				{
					string sMessage = "";
					// j starts at 1 to 3 and runs down to 0, so each message has 2 to 4 words;
					// each word is a 1- to 7-letter prefix of the fixed letter string followed by
					// a space.
					for ( int j = Random.Next( 3 ) + 1; j >= 0; j-- )
					{
						sMessage += "qwertyuiopasdfghjklzxcvbnm".Substring( 0, Random.Next( 7 ) + 1 );
						sMessage += " ";
					}
					oItems.Add( new SummaryCalendarItem( dt, sMessage ) );
				}
			}

			return Result.Success;
		}


		//____________________________________________________________________________
		public Result GetDetailCalendarItems( IDetailCalendarItemCollection oItems, string[] oEmployeeIds, bool showCompleted, bool showUnassigned )
		{
			// Keys restart at 1001 on each call and grow by one per item, so they are unique only
			// within one call.
			int iCount = 1001;
			// Walks backward from EndRange to BeginRange inclusive: for 10:00 to 11:00 the times
			// are 11:00 and 10:13. Two employees then give keys 1001 to 1004, each item an hour
			// long with the key plus _V as its second id.
			for ( DateTime dt = oItems.EndRange; dt >= oItems.BeginRange; dt = dt.AddMinutes( -47 ) )
			{

				foreach(string sEmployeeId in oEmployeeIds)
				{
					string sKey = ( iCount++ ).ToString();
					string sCaption = string.Format("Item key {0} at {1} for employee {2}", sKey, dt, sEmployeeId);
					DetailCalendarItem item = new DetailCalendarItem( sKey, sKey + "_V", dt, dt.AddHours( 1 ), "Thingy", sEmployeeId, sCaption);
					oItems.Add( item );
				}
			}

			return Result.Success;
		}
		
		
		
		
		//____________________________________________________________________________
		public override Result InitView()
		{
			return Result.Success;
		}
		
		//____________________________________________________________________________
		public Result OnZoom( string sKey ) 
		{ 
			return Result.Success; 
		}

		//____________________________________________________________________________
		public Result OnRescheduleItem( string key, string empid, DateTime startDate, IDetailCalendarItemCollection items )
		{
			return Result.Success;
		}
	}
}
