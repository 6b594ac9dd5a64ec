// Stand-in for the platform: results, the application server, configuration, users, rights and preferences.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Welririx.Common;
using Welririx.Core.AccessControl;
using Welririx.Core.Configuration;
using Welririx.Core.Configuration.ScheduleCalendar;
using Welririx.Resources;
using Welririx.UI.Web;

namespace Welririx.Core
{
	/// <summary>How grave a result is.</summary>
	public enum ResultSeverity
	{
		Success,
		NoDataFound,
		Error
	}

	/// <summary>The outcome of a platform call; a sum of results keeps every part.</summary>
	public class Result
	{
		private readonly List<Result> m_oParts = new List<Result>();

		/// <summary>Creates a result.</summary>
		public Result(object oSource, long lCode, ResultSeverity eSeverity, string sMessage)
			: this(oSource, lCode, eSeverity, sMessage, null)
		{
		}

		/// <summary>Creates a result with the exception behind it.</summary>
		public Result(object oSource, long lCode, ResultSeverity eSeverity, string sMessage, Exception oInner)
		{
			Source = oSource;
			Code = lCode;
			Severity = eSeverity;
			Message = sMessage;
			Inner = oInner;
			m_oParts.Add(this);
		}

		/// <summary>A new successful result.</summary>
		public static Result Success
		{
			get { return new Result(null, 0, ResultSeverity.Success, ""); }
		}

		public object Source { get; private set; }
		public long Code { get; private set; }
		public ResultSeverity Severity { get; private set; }
		public Exception Inner { get; private set; }

		/// <summary>The message of every failed part.</summary>
		public string Message { get; private set; }

		public bool IsSuccess
		{
			get { return m_oParts.All(oPart => oPart.Severity != ResultSeverity.Error); }
		}

		public bool HasFailed
		{
			get { return !IsSuccess; }
		}

		public bool IsNoDataFound
		{
			get { return m_oParts.Any(oPart => oPart.Severity == ResultSeverity.NoDataFound); }
		}

		/// <summary>A new result holding the parts of both.</summary>
		public static Result operator +(Result oLeft, Result oRight)
		{
			List<Result> oParts = oLeft.m_oParts.Concat(oRight.m_oParts).ToList();
			Result oFailed = oParts.FirstOrDefault(oPart => oPart.Severity == ResultSeverity.Error);
			Result oSum = new Result(oLeft.Source, oFailed == null ? 0 : oFailed.Code, ResultSeverity.Success,
				string.Join("; ", oParts.Where(oPart => oPart.Severity == ResultSeverity.Error).Select(oPart => oPart.Message)));
			oSum.m_oParts.Clear();
			oSum.m_oParts.AddRange(oParts);
			return oSum;
		}

		public override string ToString()
		{
			return Message;
		}
	}

	/// <summary>An exception that carries a failed result.</summary>
	public class ResultException : Exception
	{
		public ResultException(Result oResult)
			: this(oResult.Message, oResult)
		{
		}

		public ResultException(string sMessage, Result oResult)
			: base(sMessage == oResult.Message ? sMessage : sMessage + ": " + oResult.Message, oResult.Inner)
		{
			Result = oResult;
		}

		public Result Result { get; private set; }
	}

	/// <summary>The application server: configuration and business components.</summary>
	public static class ServerApplication
	{
		private static ScheduleCalendarConfig m_oScheduleCalendarConfig;

		/// <summary>The Schedule Calendar's settings, read from the module's settings file.</summary>
		public static ScheduleCalendarConfig ScheduleCalendarConfig
		{
			get
			{
				if (m_oScheduleCalendarConfig == null)
				{
					m_oScheduleCalendarConfig = new ScheduleCalendarConfig(VisualApplet.MapPath("~/ScheduleCalendar/ScheduleCalendar.config"));
				}
				return m_oScheduleCalendarConfig;
			}
		}

		/// <summary>The system settings.</summary>
		public static SystemConfig SysConfig
		{
			get { return new SystemConfig(); }
		}

		/// <summary>Creates a business component by its full class name for the user.</summary>
		public static object NewComponent(string sMoniker, IAccessUser oUser)
		{
			Type oType = typeof(ServerApplication).Assembly.GetType(sMoniker, true);
			return Activator.CreateInstance(oType);
		}
	}
}

namespace Welririx.Core.Configuration
{
	/// <summary>The system settings, from the store.</summary>
	public class SystemConfig
	{
		public bool ExchangeEnabled
		{
			get { return DataStore.Current.ExchangeEnabled; }
		}
	}
}

namespace Welririx.Core.Configuration.ScheduleCalendar
{
	/// <summary>The Schedule Calendar's settings.</summary>
	public class ScheduleCalendarConfig
	{
		/// <summary>Reads the settings file: one applet element per child calendar.</summary>
		public ScheduleCalendarConfig(string sPath)
		{
			XmlDocument oDoc = new XmlDocument();
			oDoc.Load(sPath);
			AppletMonikers = new ScheduleCalendarAppletConfigCollection(oDoc.SelectNodes("//applet").Cast<XmlElement>()
				.Select(oNode => new ScheduleCalendarAppletConfig(oNode.GetAttribute("AppletMoniker"),
					oNode.GetAttribute("DisplayName"), oNode.GetAttribute("License"))).ToList());
		}

		public ScheduleCalendarAppletConfigCollection AppletMonikers { get; private set; }
	}

	/// <summary>The configured child calendar applets.</summary>
	public class ScheduleCalendarAppletConfigCollection : ReadOnlyCollection<ScheduleCalendarAppletConfig>
	{
		public ScheduleCalendarAppletConfigCollection(IList<ScheduleCalendarAppletConfig> oItems)
			: base(oItems)
		{
		}
	}

	/// <summary>One child calendar applet.</summary>
	public class ScheduleCalendarAppletConfig
	{
		public ScheduleCalendarAppletConfig(string sAppletMoniker, string sDisplayName, string sLicense)
		{
			AppletMoniker = sAppletMoniker;
			DisplayName = sDisplayName;
			License = sLicense;
		}

		public string AppletMoniker { get; private set; }
		public string DisplayName { get; private set; }
		public string License { get; private set; }
	}
}

namespace Welririx.Core.AccessControl
{
	/// <summary>A signed-in user.</summary>
	public interface IAccessUser
	{
		IEmployee Employee { get; }
		string UserName { get; }
		bool HasLicense(string sLicense);
		bool HasAssignedServerLicense(string sLicense);
	}

	/// <summary>A user of the store. The licence server always refuses.</summary>
	public class AccessUser : IAccessUser
	{
		/// <summary>Signs a user of the store in; an unknown name fails.</summary>
		public static Result SignIn(string sUserName, out IAccessUser oUser)
		{
			oUser = null;
			XmlElement oNode = DataStore.Current.FindUser(sUserName);
			if (oNode == null)
			{
				return new Result(null, 1, ResultSeverity.Error, string.Format("Unknown user \"{0}\".", sUserName));
			}
			AccessUser oAccessUser = new AccessUser();
			oAccessUser.UserName = sUserName;
			if (oNode.GetAttribute("employee") != string.Empty)
			{
				Employee oEmployee = new Employee();
				oEmployee.EmployeeID = oNode.GetAttribute("employee");
				Result oResult = oEmployee.Load();
				if (oResult.HasFailed)
				{
					return oResult;
				}
				oAccessUser.Employee = oEmployee;
			}
			oUser = oAccessUser;
			return Result.Success;
		}

		public IEmployee Employee { get; private set; }
		public string UserName { get; private set; }

		public bool HasLicense(string sLicense)
		{
			return false;
		}

		public bool HasAssignedServerLicense(string sLicense)
		{
			return false;
		}
	}
}

namespace Welririx.Core.Business
{
	/// <summary>A business component.</summary>
	public interface IComponent
	{
	}
}

namespace Welririx.Core.RightsManager
{
	/// <summary>The rights a user may hold.</summary>
	public enum RightsGen
	{
		ViewUnassigned,
		ViewReminders,
		CertifiedEmployees,
		Leave,
		ReassignCertificate
	}
}

namespace Welririx.Core.Prefs
{
	/// <summary>
	/// A user's preferences for one applet, kept in the store as text through each value's TypeConverter.
	/// </summary>
	public class AppletPreferences
	{
		private readonly string m_sStoreKey;
		private readonly Dictionary<string, object> m_oValues = new Dictionary<string, object>();

		/// <summary>Reads the user's stored preferences for the applet.</summary>
		public AppletPreferences(IAccessUser oUser, VisualApplet oApplet)
		{
			m_sStoreKey = oUser.UserName + "|" + oApplet.GetType().FullName;
			Dictionary<string, KeyValuePair<Type, string>> oStored;
			if (DataStore.Current.Preferences.TryGetValue(m_sStoreKey, out oStored))
			{
				foreach (KeyValuePair<string, KeyValuePair<Type, string>> oEntry in oStored)
				{
					m_oValues[oEntry.Key] = oEntry.Value.Key == null ? null
						: TypeDescriptor.GetConverter(oEntry.Value.Key).ConvertFromString(oEntry.Value.Value);
				}
			}
		}

		/// <summary>A value, or null when there is none.</summary>
		public object this[string sKey]
		{
			get
			{
				object oValue;
				m_oValues.TryGetValue(sKey, out oValue);
				return oValue;
			}
			set { m_oValues[sKey] = value; }
		}

		/// <summary>Forgets a value.</summary>
		public void Remove(string sKey)
		{
			m_oValues.Remove(sKey);
		}

		/// <summary>Writes every value to the store as text.</summary>
		public void Save()
		{
			DataStore.Current.Preferences[m_sStoreKey] = m_oValues.ToDictionary(oEntry => oEntry.Key,
				oEntry => oEntry.Value == null ? new KeyValuePair<Type, string>(null, null)
					: new KeyValuePair<Type, string>(oEntry.Value.GetType(), TypeDescriptor.GetConverter(oEntry.Value).ConvertToString(oEntry.Value)));
		}
	}
}
