// Stand-in for the platform's business components (Welririx.Resources) and mail server, working on the store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Welririx.Common;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Mapping;
using Welririx.Core.Query;
using Welririx.UI.Web;

namespace Welririx.Resources
{
	/// <summary>An employee.</summary>
	public interface IEmployee
	{
		string EmployeeID { get; set; }
		string Name { get; }
		EmployeeContact Contact { get; }
		Result Load();
		Result LoadByKey();
	}

	/// <summary>An employee's contact details.</summary>
	public class EmployeeContact
	{
		public string EMailAddress { get; internal set; }
	}

	/// <summary>An employee of the store.</summary>
	public class Employee : IEmployee, IComponent
	{
		private static readonly Dictionary<string, string> m_oFields = new Dictionary<string, string>
		{
			{ "Employee.Supervisor", "supervisor" },
			{ "Employee.ExpireDate", "expires" },
			{ "Employee.Contact.Identity.FirstName", "first" },
			{ "Employee.Contact.Identity.LastName", "last" },
			{ "Employee.Contact.Identity.MiddleName", "middle" }
		};

		private XmlElement m_oRecord;

		public string EmployeeID { get; set; }

		/// <summary>First, middle and last name, blanks left out.</summary>
		public string Name
		{
			get
			{
				return string.Join(" ", new[] { "first", "middle", "last" }.Select(sName => m_oRecord.GetAttribute(sName))
					.Where(sPart => sPart != string.Empty));
			}
		}

		public EmployeeContact Contact { get; private set; }

		/// <summary>Loads the employee of EmployeeID.</summary>
		public Result Load()
		{
			XmlElement oRecord = DataStore.Current.Find("employee", "id", EmployeeID);
			if (oRecord == null)
			{
				return new Result(this, 1, ResultSeverity.Error, string.Format("Employee \"{0}\" was not found.", EmployeeID));
			}
			Read(oRecord);
			return Result.Success;
		}

		public Result LoadByKey()
		{
			return Load();
		}

		internal void Read(XmlElement oRecord)
		{
			m_oRecord = oRecord;
			EmployeeID = oRecord.GetAttribute("id");
			Contact = new EmployeeContact { EMailAddress = oRecord.GetAttribute("email") };
		}

		/// <summary>A field by its common ID; blank is null and the expiry date is a date.</summary>
		internal static object Field(XmlElement oRecord, string sCommonId)
		{
			string sValue = oRecord.GetAttribute(m_oFields[sCommonId]);
			if (sValue == string.Empty)
			{
				return null;
			}
			return sCommonId == "Employee.ExpireDate" ? (object)DateTime.Parse(sValue, CultureInfo.InvariantCulture) : sValue;
		}
	}

	/// <summary>Employees.</summary>
	public interface IEmployeeCollection : IEnumerable
	{
		int Count { get; }
		int GetTotalCount();
		Result Load(object oParent, DBOperativeCollection oWhere, DBOperativeCollection oOrderBy, bool bDistinct, bool bActiveOnly, MappingScope eScope);
	}

	/// <summary>Employees of the store.</summary>
	public class EmployeeCollection : List<IEmployee>, IEmployeeCollection
	{
		public int GetTotalCount()
		{
			return Count;
		}

		/// <summary>Loads the employees that meet the conditions, in the given order.</summary>
		public Result Load(object oParent, DBOperativeCollection oWhere, DBOperativeCollection oOrderBy, bool bDistinct, bool bActiveOnly, MappingScope eScope)
		{
			Clear();
			IEnumerable<XmlElement> oRecords = DataStore.Current.Records("employee")
				.Where(oRecord => OperativeEvaluator.Matches(oWhere, Concatinator.And, sId => Employee.Field(oRecord, sId)));
			foreach (XmlElement oRecord in OperativeEvaluator.Order(oRecords, oOrderBy, Employee.Field))
			{
				Employee oEmployee = new Employee();
				oEmployee.Read(oRecord);
				Add(oEmployee);
			}
			return Result.Success;
		}
	}

	/// <summary>A leave type.</summary>
	public interface ILeaveType
	{
		string Code { get; set; }
		Result Load();
	}

	/// <summary>A leave type of the store.</summary>
	public class LeaveType : ILeaveType
	{
		public string Code { get; set; }

		/// <summary>Loads the type of Code; an unknown code finds no data.</summary>
		public Result Load()
		{
			if (DataStore.Current.Find("leaveType", "code", Code) == null)
			{
				return new Result(this, 2, ResultSeverity.NoDataFound, string.Format("Leave type \"{0}\" was not found.", Code));
			}
			return Result.Success;
		}
	}

	/// <summary>An employee's leave.</summary>
	public interface IEmployeeLeave
	{
		IEmployee Employee { get; }
		ILeaveType LeaveType { get; }
		DateTime LeaveDateTime { set; }
		DateTime LeaveDateTimeEnd { set; }
		Result AddEmployeeLeaveLaborUsage();
	}

	/// <summary>A leave stored as a leave record.</summary>
	public class EmployeeLeave : IEmployeeLeave
	{
		private DateTime m_dtStart;
		private DateTime m_dtEnd;

		public EmployeeLeave()
		{
			Employee = new Employee();
			LeaveType = new LeaveType();
		}

		public IEmployee Employee { get; private set; }
		public ILeaveType LeaveType { get; private set; }

		public DateTime LeaveDateTime
		{
			set { m_dtStart = value; }
		}

		public DateTime LeaveDateTimeEnd
		{
			set { m_dtEnd = value; }
		}

		/// <summary>Stores the leave for an existing employee and leave type.</summary>
		public Result AddEmployeeLeaveLaborUsage()
		{
			Result oResult = Employee.Load();
			if (oResult.IsSuccess)
			{
				oResult = LeaveType.Load();
			}
			if (oResult.IsNoDataFound)
			{
				oResult = new Result(this, 3, ResultSeverity.Error, oResult.Message);
			}
			if (oResult.IsSuccess)
			{
				DataStore.Current.Add("leave", new KeyValuePair<string, string>("employee", Employee.EmployeeID),
					new KeyValuePair<string, string>("type", LeaveType.Code),
					new KeyValuePair<string, string>("start", m_dtStart.ToString("s")),
					new KeyValuePair<string, string>("end", m_dtEnd.ToString("s")));
			}
			return oResult;
		}
	}

	/// <summary>A holiday.</summary>
	public interface IHoliday
	{
		DateTime HolidayDate { get; }
		string Comments { get; }
	}

	/// <summary>A holiday of the store.</summary>
	public class Holiday : IHoliday
	{
		public DateTime HolidayDate { get; internal set; }
		public string Comments { get; internal set; }
	}

	/// <summary>Holidays.</summary>
	public interface IHolidayCollection : IEnumerable
	{
		Result LoadByDateRange(DateTime dtBegin, DateTime dtEnd);
	}

	/// <summary>Holidays of the store.</summary>
	public class HolidayCollection : List<IHoliday>, IHolidayCollection
	{
		/// <summary>Loads the holidays from dtBegin up to, not including, dtEnd.</summary>
		public Result LoadByDateRange(DateTime dtBegin, DateTime dtEnd)
		{
			Clear();
			AddRange(DataStore.Current.Records("holiday")
				.Select(oRecord => new Holiday { HolidayDate = DateTime.Parse(oRecord.GetAttribute("date"), CultureInfo.InvariantCulture), Comments = oRecord.GetAttribute("comments") })
				.Where(oHoliday => oHoliday.HolidayDate >= dtBegin && oHoliday.HolidayDate < dtEnd));
			return Result.Success;
		}
	}

	/// <summary>An appointment on the mail server.</summary>
	public interface IExchangeMessage
	{
		DateTime StartDate { get; }
		int Duration { get; }
		string ToAddress { get; }
		string Subject { get; }
		Result QueryExchangeServerItems(string sAddresses, DateTime dtBegin, DateTime dtEnd, ref IExchangeMessageCollection oItems);
	}

	/// <summary>Appointments on the mail server.</summary>
	public interface IExchangeMessageCollection : IEnumerable
	{
	}

	/// <summary>Appointments of the store.</summary>
	public class ExchangeMessageCollection : List<IExchangeMessage>, IExchangeMessageCollection
	{
	}

	/// <summary>Stand-in for the mail server: appointments of the store.</summary>
	public class ExchangeMessage : IExchangeMessage
	{
		public DateTime StartDate { get; private set; }
		public int Duration { get; private set; }
		public string ToAddress { get; private set; }
		public string Subject { get; private set; }

		/// <summary>The appointments to the semicolon-separated addresses that start within the range.</summary>
		public Result QueryExchangeServerItems(string sAddresses, DateTime dtBegin, DateTime dtEnd, ref IExchangeMessageCollection oItems)
		{
			string[] oAddresses = sAddresses.Split(';');
			ExchangeMessageCollection oMessages = new ExchangeMessageCollection();
			oMessages.AddRange(DataStore.Current.Records("appointment")
				.Select(oRecord => new ExchangeMessage
				{
					ToAddress = oRecord.GetAttribute("to"),
					StartDate = DateTime.Parse(oRecord.GetAttribute("start"), CultureInfo.InvariantCulture),
					Duration = int.Parse(oRecord.GetAttribute("minutes")),
					Subject = oRecord.GetAttribute("subject")
				})
				.Where(oMessage => oAddresses.Contains(oMessage.ToAddress) && oMessage.StartDate >= dtBegin && oMessage.StartDate < dtEnd));
			oItems = oMessages;
			return Result.Success;
		}
	}

	/// <summary>Stand-in for another module's applet: shows an employee's viewer.</summary>
	public class EmployeeViewerApplet : ChildVisualApplet
	{
		/// <summary>Loads the employee and shows its viewer.</summary>
		public Result InitView(string sEmployeeId)
		{
			Employee oEmployee = new Employee();
			oEmployee.EmployeeID = sEmployeeId;
			Result oResult = oEmployee.Load();
			if (oResult.IsSuccess)
			{
				Session.Sent.Add(string.Format("viewer: employee {0} {1}", oEmployee.EmployeeID, oEmployee.Name));
			}
			return oResult;
		}
	}
}
