/*
 * Holds a user's calendar options in two serializable preference objects and runs the modal page
 * that edits them. CalendarInclusionPreferences keeps a list of applet monikers to leave out.
 * WeekSettingPreferences keeps working hours, a default duration, two colors and two leave type
 * codes. Each has a nested TypeConverter that turns it into comma-separated text and back.
 * CalendarOptionsApplet receives both objects in InitView and keeps them in applet state; it fills
 * checkboxes and edit controls from them in InitialLoad, and in OnSave writes the controls back,
 * validates the weekly fields and closes the window only when they pass.
 */
using System;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Calendar;
using Welririx.Core.Configuration;
using Welririx.Core.Configuration.ScheduleCalendar;
using Welririx.Core.Scheduling;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Scheduling
{
	/// <summary>
	/// Stores exclusions rather than inclusions, so an applet that appears in configuration later
	/// counts as included until it is excluded. Include and Exclude set the changed flag, which
	/// callers read through HasChanged and clear with ResetChanged; the flag is not serialized, so
	/// a deserialized instance starts unchanged.
	/// </summary>
	[Serializable]
	[System.ComponentModel.TypeConverter( typeof ( CalendarInclusionPreferences.Converter ) )]
	public class CalendarInclusionPreferences
	{
		[NonSerialized]
		private bool		m_bChanged;
		/// <summary>
		/// Include, Exclude and Includes lowercase the moniker before searching, so lookups ignore
		/// case only while the stored entries are lowercase.
		/// </summary>
		private string[]	m_oExclusionList;
		
		//____________________________________________________________________________
		public CalendarInclusionPreferences()
		{
			// A new instance starts with this one moniker excluded, so Includes returns false for
			// it until Include is called.
			m_oExclusionList = new string[] { "welririx.core.scheduling.calendartestapplet" };
		}
		
		//____________________________________________________________________________
		public void Include( string sAppletMoniker )
		{
			// A null moniker throws here, as it does in Exclude and Includes.
			sAppletMoniker = sAppletMoniker.ToLower();
			int iIndex = Array.IndexOf( m_oExclusionList, sAppletMoniker );
			
			// A moniker that is not excluded leaves the list and the changed flag as they were.
			if ( iIndex >= 0 )
			{
				// Builds a copy one shorter that skips the match: for [a, b, c] and index 1, the
				// first copy takes a and the second copies c into slot 1, giving [a, c] with order
				// kept.
				string[] oList = new string[ m_oExclusionList.Length - 1 ];
				Array.Copy( m_oExclusionList, 0, oList, 0, iIndex );
				Array.Copy( m_oExclusionList, iIndex + 1, oList, iIndex, oList.Length - iIndex );
				
				m_oExclusionList = oList;
				m_bChanged = true;
			}
		}
		
		//____________________________________________________________________________
		public void Exclude( string sAppletMoniker )
		{
			sAppletMoniker = sAppletMoniker.ToLower();
			int iIndex = Array.IndexOf( m_oExclusionList, sAppletMoniker );
			
			// An already excluded moniker is left alone and does not mark a change.
			if ( iIndex < 0 )
			{
				string[] oList = new string[ m_oExclusionList.Length + 1 ];
				Array.Copy( m_oExclusionList, 0, oList, 0, m_oExclusionList.Length );
				oList[ m_oExclusionList.Length ] = sAppletMoniker;
				// Appends and re-sorts the whole array, so [a, c] plus "B" becomes [a, b, c].
				Array.Sort( oList );
				
				m_oExclusionList = oList;
				m_bChanged = true;
			}
		}

		//____________________________________________________________________________
		internal void RemoveGarbage()
		{
			// Keeps only the monikers that match a configured applet, comparing against the
			// configured name lowercased, and preserves their order. For [a, x, c] with only a and
			// c configured, iFound ends at 2 and the list becomes [a, c].
			ScheduleCalendarAppletConfigCollection oApplets = ServerApplication.ScheduleCalendarConfig.AppletMonikers;
			String[] oList = new string[ m_oExclusionList.Length ];
			int iFound = 0;
			
			foreach ( string sMoniker in m_oExclusionList )
			{
				Boolean isNameValid = false;
				foreach ( ScheduleCalendarAppletConfig oAppletConfig in oApplets )
				{
					if ( oAppletConfig.AppletMoniker.ToLower() == sMoniker )
					{
						isNameValid = true;
						break;
					}
				}
				
				if ( isNameValid )
				{
					oList[ iFound++ ] = sMoniker;
				}
			}
			
			// The array is replaced only when something was dropped; HasChanged is not touched
			// here.
			if ( iFound < m_oExclusionList.Length )
			{
				string[] oNewList = new string[ iFound ];
				Array.Copy( oList, 0, oNewList, 0, iFound );
				m_oExclusionList = oNewList;
			}
		}
		
		//____________________________________________________________________________
		public bool Includes( string sAppletMoniker )
		{
			// True when the lowercased moniker is absent from the exclusion list.
			return Array.IndexOf( m_oExclusionList, sAppletMoniker.ToLower() ) < 0;
		}
		
		//____________________________________________________________________________
		public bool HasChanged
		{
			get { return m_bChanged; }
		}
		
		//____________________________________________________________________________
		public void ResetChanged()
		{
			m_bChanged = false;
		}
		
		//____________________________________________________________________________
		private CalendarInclusionPreferences( string[] oExclusions )
		{
			// Called by the converter; stores the split array as it is, so entries are not
			// lowercased or sorted and the default exclusion is not added.
			m_oExclusionList = oExclusions;
		}
		
		//____________________________________________________________________________
		public class Converter : System.ComponentModel.TypeConverter
		{
			public override object ConvertFrom( 
				System.ComponentModel.ITypeDescriptorContext context,
				System.Globalization.CultureInfo culture,
				object value
			)
			{
				// Splits on commas with no trimming, so "a, b" yields "a" and " b"; value must be
				// a string or the cast throws.
				string[] oExclusions = ((string)value).Split( ',' );
				return new CalendarInclusionPreferences( oExclusions );
			}
			
			//____________________________________________________________________________
			public override object ConvertTo(
				System.ComponentModel.ITypeDescriptorContext context,
				System.Globalization.CultureInfo culture,
				object value,
				Type destinationType
			)
			{
				CalendarInclusionPreferences oPreferences = value as CalendarInclusionPreferences;
				// The reverse of ConvertFrom: [a, b] becomes "a,b".
				return string.Join( ",", oPreferences.m_oExclusionList );
			}
			
			//____________________________________________________________________________
			public override bool CanConvertFrom(
				System.ComponentModel.ITypeDescriptorContext context,
				Type sourceType
			)
			{
				return typeof( string ).IsAssignableFrom( sourceType );
			}

			//____________________________________________________________________________
			public override bool CanConvertTo(
				System.ComponentModel.ITypeDescriptorContext context,
				Type destinationType
			)
			{
				// True for string and for object, since a string can be assigned to either.
				return destinationType.IsAssignableFrom( typeof( string ) );
			}
		}
	}
	
	//____________________________________________________________________________
	[Serializable]
	[System.ComponentModel.TypeConverter( typeof ( WeekSettingPreferences.Converter ) )]
	public class WeekSettingPreferences
	{
		
		/// <summary>
		/// Converter writes these fields in this order: weekdays flag, start, end, duration, the
		/// two colors, then the sick and vacation leave types. The private constructor reads them
		/// back by the same positions.
		/// </summary>
		private bool			m_WeekdaysOnly;
		private DateTime		m_StartTime;
		private DateTime		m_EndTime;
		private int				m_DefaultDuration;
		private System.Drawing.Color	m_DynamicColor;
		private System.Drawing.Color	m_StaticColor;
		private string			m_SickLeaveType;
		private string			m_VacationLeaveType;

		[NonSerialized]
		private bool			m_bChanged;
		//____________________________________________________________________________
		public WeekSettingPreferences()
		{
			m_WeekdaysOnly = true;
			// Defaults are 08:00 and 17:00 on DateTime.MinValue, weekdays only, duration 2 and two
			// fixed colors; the leave types start null.
			m_StartTime = DateTime.MinValue.Add( new TimeSpan( 8, 0, 0 ) );
			m_EndTime = DateTime.MinValue.Add( new TimeSpan( 17, 0, 0 ) );
			m_DefaultDuration = 2;
			m_DynamicColor = System.Drawing.ColorTranslator.FromHtml( "#000088" );
			m_StaticColor  = System.Drawing.ColorTranslator.FromHtml( "#850609" );
		}
		
		public DateTime StartTime
		{
			get
			{
				return m_StartTime;
			}
			set
			{
				// Compares only the time of day: setting 08:00 on another date keeps HasChanged
				// false but still stores the new date.
				if ( m_StartTime.TimeOfDay != value.TimeOfDay )
				{
					m_bChanged = true;
				}

				m_StartTime = value;
			}
		}

		public DateTime EndTime
		{
			get
			{
				return m_EndTime;
			}
			set
			{
				// Same time-of-day rule as StartTime.
				if ( m_EndTime.TimeOfDay != value.TimeOfDay )
				{
					m_bChanged = true;
				}

				m_EndTime = value;
			}
		}
		
		public bool WeekdaysOnly
		{
			get
			{
				return m_WeekdaysOnly;
			}
			set
			{
				if ( m_WeekdaysOnly != value )
				{
					m_bChanged = true;
				}
				
				m_WeekdaysOnly = value;
			}
		}
		
		public int DefaultDuration
		{
			get
			{
				return m_DefaultDuration;
			}
			set
			{
				if ( m_DefaultDuration != value )
				{
					m_bChanged = true;
				}
				
				m_DefaultDuration = value;
			}
		}
		
		public System.Drawing.Color DynamicColor
		{
			get
			{
				return m_DynamicColor;
			}
			set
			{
				if (m_DynamicColor != value)
				{
					m_bChanged = true;
				}
				
				m_DynamicColor = value;
			}
		}
		
		public System.Drawing.Color StaticColor
		{
			get
			{
				return m_StaticColor;
			}
			set
			{
				if (m_StaticColor != value)
				{
					m_bChanged = true;
				}
				
				m_StaticColor = value;
			}
		}
		
		public string SickLeaveType
		{
			get
			{
				return m_SickLeaveType;
			}
			set
			{
				if ( m_SickLeaveType != value )
				{
					m_bChanged = true;
				}
				
				m_SickLeaveType = value;
			}
		}
		
		public string VacationLeaveType
		{
			get
			{
				return m_VacationLeaveType;
			}
			set
			{
				if ( m_VacationLeaveType != value )
				{
					m_bChanged = true;
				}
				
				m_VacationLeaveType = value;
			}
		}
		
		//____________________________________________________________________________
		public bool HasChanged
		{
			get { return m_bChanged; }
		}
		
		//____________________________________________________________________________
		public void ResetChanged()
		{
			m_bChanged = false;
		}
		
		//____________________________________________________________________________
		
		private WeekSettingPreferences( string[] oPrefs )
		{
			m_WeekdaysOnly = true;
			m_StartTime = DateTime.MinValue.Add( new TimeSpan( 8, 0, 0 ) );
			m_EndTime = DateTime.MinValue.Add( new TimeSpan( 17, 0, 0 ) );
			m_DefaultDuration = 2;
			m_DynamicColor = System.Drawing.ColorTranslator.FromHtml( "#000088" );
			m_StaticColor  = System.Drawing.ColorTranslator.FromHtml( "#850609" );
			
			
			// Starts from the same defaults as the public constructor, then overwrites each field
			// whose position exists in the array; a shorter array leaves the later fields at their
			// defaults.
			int iListSize = oPrefs.Length;
			if ( iListSize > 0 )
			{
				// TryParse writes the type's default on failure, so an unreadable first field
				// gives false rather than the default true.
				bool.TryParse( oPrefs[ 0 ], out m_WeekdaysOnly );
				
				if ( iListSize > 1 )
				{
					// An unreadable time becomes DateTime.MinValue, that is 00:00, and an
					// unreadable duration below becomes 0.
					DateTime.TryParse( oPrefs[ 1 ], out m_StartTime );
				}

				if ( iListSize > 2 )
				{
					DateTime.TryParse( oPrefs[ 2 ], out m_EndTime );
				}

				if ( iListSize > 3 )
				{
					int.TryParse( oPrefs[ 3 ], out m_DefaultDuration );
				}

				// ColorTranslator.FromHtml throws on text it cannot read, unlike the TryParse
				// fields above. The setters' changed flag is reset below, as nothing changed yet.
				if ( iListSize > 4 )
				{
					DynamicColor = System.Drawing.ColorTranslator.FromHtml( oPrefs[ 4 ] );
				}

				if ( iListSize > 5 )
				{
					StaticColor = System.Drawing.ColorTranslator.FromHtml( oPrefs[ 5 ] );
				}
				
				if ( iListSize > 6 )
				{
					this.SickLeaveType = oPrefs[ 6 ];
				}
				if ( iListSize > 7 )
				{
					this.VacationLeaveType = oPrefs[ 7 ];
				}
			}
			ResetChanged();
		}
		//____________________________________________________________________________
		public class Converter : System.ComponentModel.TypeConverter
		{
			public override object ConvertFrom( 
				System.ComponentModel.ITypeDescriptorContext context,
				System.Globalization.CultureInfo culture,
				object value
			)
			{
				// A string with fewer than eight parts fills only the leading fields, as the
				// constructor's length checks allow.
				string[] oPrefs = ((string)value).Split( ',' );
				return new WeekSettingPreferences( oPrefs );
			}
			
			//____________________________________________________________________________
			public override object ConvertTo(
				System.ComponentModel.ITypeDescriptorContext context,
				System.Globalization.CultureInfo culture,
				object value,
				Type destinationType
			)
			{
				WeekSettingPreferences oPreferences = ( WeekSettingPreferences ) value;
				// The flag and times are written with default formatting, which bool.TryParse and
				// DateTime.TryParse read back. A null leave type is written as empty text and so
				// returns as an empty string.
				string sValue = string.Format ( "{0},{1},{2},{3},{4},{5},{6},{7}", oPreferences.WeekdaysOnly, 
					                                                               oPreferences.StartTime, 
					                                                               oPreferences.EndTime, 
					                                                               oPreferences.DefaultDuration,
					                                                               System.Drawing.ColorTranslator.ToHtml( oPreferences.DynamicColor ), 
					                                                               System.Drawing.ColorTranslator.ToHtml( oPreferences.StaticColor ),
					                                                               oPreferences.SickLeaveType,
					                                                               oPreferences.VacationLeaveType);
				return sValue;
			}
			
			//____________________________________________________________________________
			public override bool CanConvertFrom(
				System.ComponentModel.ITypeDescriptorContext context,
				Type sourceType
			)
			{
				// Conversion is offered only from string.
				return typeof( string ).IsAssignableFrom( sourceType );
			}

			//____________________________________________________________________________
			public override bool CanConvertTo(
				System.ComponentModel.ITypeDescriptorContext context,
				Type destinationType
			)
			{
				return destinationType.IsAssignableFrom( typeof( string ) );
			}
		}
	}
	
	//____________________________________________________________________________
	public class CalendarOptionsApplet : ChildVisualApplet
	{
		/// <summary>
		/// Keys under which the three values below are kept in applet state.
		/// </summary>
		static readonly string	m_sPreferencesStateId	= "preferences";
		static readonly string	m_sWeekPrefsStateId	    = "weekSettings";
		static readonly string	m_sAppletMonikersStateId= "appletMonikers";
		
		/// <summary>
		/// These properties read and write applet state rather than a field; a value that is
		/// missing or of another type reads as null through the as cast.
		/// </summary>
		private CalendarInclusionPreferences m_oPreferences
		{
			get	{ return GetStateValue( m_sPreferencesStateId ) as CalendarInclusionPreferences; }
			set	{ SaveStateValue( m_sPreferencesStateId, value ); }
		}
		private WeekSettingPreferences m_oWeekSettings
		{
			get	{ return GetStateValue( m_sWeekPrefsStateId ) as WeekSettingPreferences; }
			set	{ SaveStateValue( m_sWeekPrefsStateId, value ); }
		}	
		private string[] m_oAppletMonikers
		{
			get	{ return GetStateValue( m_sAppletMonikersStateId ) as string[]; }
			set	{ SaveStateValue( m_sAppletMonikersStateId, value ); }
		}
		
		//____________________________________________________________________________
		protected override void CleanUpStateSettings()
		{
			// Clears all three keys before the base cleanup.
			ClearStateValue( m_sPreferencesStateId );
			ClearStateValue( m_sAppletMonikersStateId );
			ClearStateValue( m_sWeekPrefsStateId );
			base.CleanUpStateSettings();
		}
		
		//____________________________________________________________________________
		protected override string PageUrl
		{
			get { return PagePath + "/CalendarOptionsPage.aspx"; }
		}
		
		//____________________________________________________________________________
		public Result InitView( CalendarInclusionPreferences preferences, WeekSettingPreferences weekSettings)
		{
			// Both objects go into state before the window opens, because InitialLoad and OnSave
			// read them back from there.
			m_oPreferences = preferences;
			m_oWeekSettings = weekSettings;
			Result oResult = Result.Success;
			
			if ( oResult.IsSuccess )
			{
				oResult = OpenModalWindow( PageUrl, 450, 756, LoadLocalString( "WindowTitle" ) );
			}
			
			return oResult;
		}

		
		//____________________________________________________________________________
		protected override Result InitialLoad()
		{
			Result oResult = base.InitialLoad();
			if ( oResult.IsSuccess )
			{
				// The first tab page gets the applet checkboxes and the second the weekly fields;
				// the page is filled only if both content loads combine to a success.
				TabPane tpPane = (TabPane) FindControl( "tpOptions" );

				oResult += tpPane.Pages[ 0 ].LoadContent( PagePath + "/CalendarPageDataOptions.ascx" );
				oResult += tpPane.Pages[ 1 ].LoadContent( PagePath + "/CalendarPageWeeklyOptions.ascx" );
				
				if ( oResult.IsSuccess )
				{
					CalendarInclusionPreferences oPreferences = m_oPreferences;
					
					// Load data into page:
					
					GroupArea gbGroupArea = (GroupArea) FindControl( "_gbGroupArea" );
					ScheduleCalendarConfig oConfigSection = ServerApplication.ScheduleCalendarConfig;
					ScheduleCalendarAppletConfigCollection oApplets = oConfigSection.AppletMonikers;
					
					// One slot per configured applet, indexed like the config collection. Slots
					// for applets the user may not see stay null, and OnSave relies on that to
					// skip them.
					string[] oAppletMonikers = new string[ oApplets.Count ];
					m_oAppletMonikers = oAppletMonikers;
					
					GroupArea gbLabelGroupArea = (GroupArea) FindControl( "labelArea" );
					// The label area goes in as the first row, above the checkboxes.
					gbGroupArea.PositionedControls.AddControlRow( gbLabelGroupArea);
					
					for ( int i = 0; i < oApplets.Count; i++ )
					{
						ScheduleCalendarAppletConfig oAppletConfig = oApplets[ i ];
						// An applet with no license string is shown to everyone; otherwise the
						// current user must hold that license.
						if ( ( oAppletConfig.License == null ) || ( oAppletConfig.License == string.Empty ) ||
							  CurrentUser.HasLicense( oAppletConfig.License ) )
						{
							oAppletMonikers[ i ] = oAppletConfig.AppletMoniker;
							
							CheckBox cbOption = new CheckBox();
							gbGroupArea.PositionedControls.AddControlRow( cbOption );
							
							cbOption.Text = oAppletConfig.DisplayName;
							// A box is ticked when the applet is not in the exclusion list.
							cbOption.Checked = oPreferences.Includes( oAppletConfig.AppletMoniker );
							
							// The ID carries the config index i, not a count of shown boxes: with
							// applets 0 and 2 shown, the IDs are _Option_0 and _Option_2, and
							// OnSave finds them through the same index.
							cbOption.ID = string.Format( "_Option_{0}", i.ToString() );
						}
					}
					
					((CheckBox) FindControl( "cbWeekdays" )).Checked = m_oWeekSettings.WeekdaysOnly;
					((EditBox) FindControl( "ebStartTime" )).Value = m_oWeekSettings.StartTime;
					((EditBox) FindControl( "ebEndTime" )).Value = m_oWeekSettings.EndTime;
					((EditBox) FindControl( "ebDuration" )).Value = m_oWeekSettings.DefaultDuration;
					((ColorSelector) FindControl( "csAssigned" )).ColorValue = m_oWeekSettings.DynamicColor;
					((ColorSelector) FindControl( "csStatic" )).ColorValue = m_oWeekSettings.StaticColor;
					((EditBox) FindControl( "ebSickLeaveType" )).Value = m_oWeekSettings.SickLeaveType;
					((EditBox) FindControl( "ebVacationLeaveType" )).Value = m_oWeekSettings.VacationLeaveType;
				}
			}
			return oResult;
		}
		
		//____________________________________________________________________________
		public Result OnCancel() 
		{ return base.DefaultCancelRule(); }

		//____________________________________________________________________________
		public Result OnSave()
		{
			string[] oAppletMonikers = m_oAppletMonikers;
			CalendarInclusionPreferences oPreferences = m_oPreferences;
			
			// The control id is based on the index of the applet list.
			for ( int i = 0; i < oAppletMonikers.Length; i++ )
			{
				string sAppletMoniker = oAppletMonikers[ i ];
				// A null slot is an applet the user had no checkbox for; its current inclusion is
				// left untouched.
				if ( sAppletMoniker != null )
				{
					string sControlId = string.Format( "_Option_{0}", i.ToString() );
					// The cast needs the control value to be a boxed bool.
					bool bInclude = (bool) GetControlValContaining( sControlId );
					if ( bInclude )
					{
						oPreferences.Include( sAppletMoniker );
					}
					else
					{
						oPreferences.Exclude( sAppletMoniker );
					}
				}
			}
			
			// Drops exclusions that name applets not in the current configuration.
			oPreferences.RemoveGarbage();
			
			// Inclusion changes above are applied even when validation fails. On failure a message
			// box has already been opened and Success is returned without closing the window.
			if ( ValidateWeeklySettings( oPreferences ) )
			{	
				return CloseModalView();
			}
			else
			{
				return Result.Success;
			}
			
		}
		
		//____________________________________________________________________________
		private class ResultCodes
		{
		}
		
		//____________________________________________________________________________
		public Result OnSelectAll()
		{
			// IDs are gathered first so that ControlValues is not changed while its keys are being
			// enumerated. Any key containing _Option_ counts as an applet checkbox.
			List<string> checkboxIDs = new List<string>();
			foreach ( string sControlId in ControlValues.Keys )
			{
				if ( sControlId.Contains( "_Option_" ) )
				{
					checkboxIDs.Add( sControlId );
				}
			}
			
			foreach ( string id in checkboxIDs )
			{
				this.SetControlValue( id, true );
			}
			
			return Result.Success;
		}
		//____________________________________________________________________________
		public Result OnClearAll()
		{
			// Same two passes as OnSelectAll, setting every applet checkbox to false.
			List<string> checkboxIDs = new List<string>();
			foreach ( string sControlId in ControlValues.Keys )
			{
				if ( sControlId.Contains( "_Option_" ) )
				{
					checkboxIDs.Add( sControlId );
				}
			}
			
			foreach ( string id in checkboxIDs )
			{
				this.SetControlValue( id, false );
			}
			
			return Result.Success;
		}
		
		/// <summary>
		/// Copies the weekly controls into m_oWeekSettings while checking them, and stops at the
		/// first bad value: the start time is parsed, the end time only if the start was good, then
		/// their times of day are compared, then the leave codes. The weekdays flag is stored first
		/// and the duration and colors last whatever the outcome, so a false result still leaves
		/// those updated.
		/// </summary>
		private bool ValidateWeeklySettings( CalendarInclusionPreferences oPreferences )
		{
			bool bValid = true;
			
			// Make sure that the weekly settings are valid...
			m_oWeekSettings.WeekdaysOnly = (bool) GetControlValContaining( "cbWeekdays" );

			string sStartTime = GetControlValContaining( "ebStartTime" ).ToString();
			DateTime dtStartTime;
			if ( !DateTime.TryParse( sStartTime, out dtStartTime ) )
			{
				OpenMessageBox( "Invalid start time entered" );
				bValid = false;
			}
			else
			{
				m_oWeekSettings.StartTime = dtStartTime;
			}
			string sEndTime = this.GetControlValContaining( "ebEndTime" ).ToString();
			DateTime dtEndTime;
			if ( bValid )
			{
				if ( !DateTime.TryParse( sEndTime, out dtEndTime ) )
				{
					OpenMessageBox( "Invalid end time entered" );
					bValid = false;
				}
				else
				{
					m_oWeekSettings.EndTime = dtEndTime;
				}
			}
			
			if ( bValid )
			{
				// Only times of day are compared, so a 17:00 start with an 08:00 end fails, and
				// equal times fail too.
				if ( m_oWeekSettings.StartTime.TimeOfDay >= m_oWeekSettings.EndTime.TimeOfDay )
				{
					OpenMessageBox( "End time must be later than start time" );
					bValid = false;
				}
			}
			
			if ( bValid )
			{
				//check leave types
				string sSickLeaveType = ( string ) GetControlValContaining( "ebSickLeaveType" );
				string sVacationLeaveType = ( string ) GetControlValContaining( "ebVacationLeaveType" );
				
				// One leave type component is reused: its Code is set and Load called for the sick
				// code, then again for the vacation code.
				ILeaveType oLeaveType = (ILeaveType) NewComponent("Welririx.Resources.LeaveType");
				Result oLoadResult = Result.Success;
				if ( !string.IsNullOrEmpty( sSickLeaveType ) )
				{
					oLeaveType.Code = sSickLeaveType;
					oLoadResult = oLeaveType.Load();
					// A leave code that loads successfully but finds no data is rejected, and one
					// whose load failed is not stored. An empty field skips the check and clears
					// the stored type.
					if ( oLoadResult.IsSuccess && oLoadResult.IsNoDataFound )
					{
						oLoadResult = OpenMessageBox( "Invalid Leave Type" );
						bValid = false;
					}
					else if ( oLoadResult.IsSuccess )
					{
						m_oWeekSettings.SickLeaveType = sSickLeaveType;
					}
				}
				else
				{
					m_oWeekSettings.SickLeaveType = sSickLeaveType;
				}
				// The vacation check runs only while oLoadResult is a success. After an invalid
				// sick code it holds the message box's result, not the load's; after a failed sick
				// load the vacation type is neither checked nor stored.
				if ( oLoadResult.IsSuccess && !string.IsNullOrEmpty( sVacationLeaveType ) )
				{
					oLeaveType.Code = sVacationLeaveType;
					oLoadResult = oLeaveType.Load();
					if ( oLoadResult.IsSuccess && oLoadResult.IsNoDataFound )
					{
						oLoadResult = OpenMessageBox( "Invalid Leave Type" );
						bValid = false;
					}
					else if ( oLoadResult.IsSuccess )
					{
						m_oWeekSettings.VacationLeaveType = sVacationLeaveType;
					}
				}
				else if ( oLoadResult.IsSuccess )
				{
					m_oWeekSettings.VacationLeaveType = sVacationLeaveType;
				}
				
				// A failed load of either code ends here as a thrown ResultException rather than a
				// message box.
				if ( oLoadResult.HasFailed )
				{
					throw new ResultException( oLoadResult );
				}
			}
			
			// These unboxing casts need the controls to yield exactly an int and a Color, or they
			// throw.
			m_oWeekSettings.DefaultDuration = (int) GetControlValContaining( "ebDuration" );

			m_oWeekSettings.DynamicColor = (System.Drawing.Color) GetControlValContaining( "csAssigned" );
			m_oWeekSettings.StaticColor  = (System.Drawing.Color) GetControlValContaining( "csStatic" );
			
			
			return bValid;
		}
	}
	
}
