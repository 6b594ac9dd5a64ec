// Stand-in for the platform's web controls: controls on System.Web's own control tree, each with its
// value, and the page commands that the browser's calendar script takes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Calendar;
using Welririx.Core.Client;
using Welririx.UI.Base;
using Welririx.UI.Web;
using Welririx.Utilities;

namespace Welririx.UI.Base
{
	/// <summary>A control with a value: its main state.</summary>
	public interface IValueControl
	{
		object Value { get; set; }
	}
}

namespace Welririx.Core.Client
{
	/// <summary>A command that a page sends to a control's script in the browser.</summary>
	public abstract class ClientCommand
	{
		protected ClientCommand(string sControlId)
		{
			ControlId = sControlId;
		}

		public string ControlId { get; private set; }

		/// <summary>The command's data as the browser's script reads it.</summary>
		public abstract string Script { get; }

		public override string ToString()
		{
			return string.Format("{0} {1} {2}", GetType().Name, ControlId, Script);
		}
	}
}

namespace Welririx.UI.Controls
{
	/// <summary>Loads an .aspx or .ascx view: its Inherits class, one control per runat="server" element.</summary>
	public static class ViewLoader
	{
		/// <summary>Builds the view, binds its code-behind fields by control ID, and runs OnInit and OnLoad.</summary>
		public static Control Load(string sPath)
		{
			string sText = File.ReadAllText(sPath);
			Match oDirective = Regex.Match(sText, "<%@\\s*(Page|Control)(.*?)%>", RegexOptions.Singleline);
			Match oInherits = Regex.Match(oDirective.Groups[2].Value, "Inherits=\"([^\"]+)\"");
			Type oType = oInherits.Success
				? VisualApplet.FindType(oInherits.Groups[1].Value)
				: oDirective.Groups[1].Value == "Page" ? typeof(Welririx.UI.Web.Controls.Page) : typeof(UserControl);
			Control oRoot = (Control)Activator.CreateInstance(oType);
			oRoot.ID = oRoot is UserControl ? Path.GetFileNameWithoutExtension(sPath) : null;

			XmlDocument oDoc = new XmlDocument();
			oDoc.LoadXml("<view xmlns:wx=\"urn:welririx\" xmlns:asp=\"urn:asp\">" + sText.Substring(oDirective.Index + oDirective.Length) + "</view>");
			AddControls(oDoc.DocumentElement, oRoot, oRoot);
			foreach (string sMethod in new[] { "OnInit", "OnLoad" })
			{
				typeof(Control).GetMethod(sMethod, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(oRoot, new object[] { EventArgs.Empty });
			}
			return oRoot;
		}

		private static void AddControls(XmlElement oElement, Control oParent, Control oRoot)
		{
			foreach (XmlElement oChild in oElement.ChildNodes.OfType<XmlElement>())
			{
				Control oControl = oParent;
				if (oChild.GetAttribute("runat") == "server")
				{
					oControl = (Control)Activator.CreateInstance(oChild.Prefix == "asp"
						? typeof(WebControl).Assembly.GetType("System.Web.UI.WebControls." + oChild.LocalName, true)
						: typeof(ViewLoader).Assembly.GetType("Welririx.UI.Web.Controls." + oChild.LocalName, true));
					foreach (XmlAttribute oAttribute in oChild.Attributes.Cast<XmlAttribute>().Where(oFound => oFound.Name != "runat"))
					{
						System.ComponentModel.PropertyDescriptor oProperty = System.ComponentModel.TypeDescriptor.GetProperties(oControl)[oAttribute.Name];
						oProperty.SetValue(oControl, oProperty.Converter.ConvertFromInvariantString(oAttribute.Value));
					}
					oParent.Controls.Add(oControl);
					System.Reflection.FieldInfo oField = oRoot.GetType().GetField(oControl.ID ?? "",
						System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
					if (oField != null && oField.FieldType.IsInstanceOfType(oControl))
					{
						oField.SetValue(oRoot, oControl);
					}
				}
				AddControls(oChild, oControl, oRoot);
			}
		}
	}
}

namespace Welririx.UI.Web.Controls
{
	/// <summary>The script files a page includes.</summary>
	public class ScriptIncludes
	{
		public ScriptIncludes()
		{
			Includes = new List<ScriptFileReference>();
		}

		public List<ScriptFileReference> Includes { get; private set; }
	}

	/// <summary>A platform page: its title, scripts and the commands it sends to the browser.</summary>
	public class Page : System.Web.UI.Page
	{
		public Page()
		{
			ScriptMgr = new ScriptIncludes();
			PostedValues = new Dictionary<string, object>();
		}

		public string HeaderTitle { get; set; }
		public ScriptIncludes ScriptMgr { get; private set; }

		/// <summary>Values posted for IDs that have no control on the page.</summary>
		public Dictionary<string, object> PostedValues { get; private set; }

		/// <summary>The applet behind the page.</summary>
		public VisualApplet Applet { get; set; }

		public bool IsDebug()
		{
			return false;
		}

		/// <summary>Sends a command to the browser.</summary>
		public Result AddCommand(ClientCommand oCommand)
		{
			Applet.Session.Sent.Add(oCommand);
			return Result.Success;
		}
	}

	/// <summary>A text label; its value is what it shows.</summary>
	public class Label : WebControl, IValueControl
	{
		public object Value { get; set; }
	}

	public class Button : WebControl
	{
	}

	public class NavigationBar : WebControl
	{
	}

	public class TextTemplate : WebControl
	{
	}

	/// <summary>A text entry box.</summary>
	public class EditBox : WebControl, IValueControl
	{
		/// <summary>How the text is shown.</summary>
		public enum TextFormats
		{
			Time
		}

		public object Value { get; set; }
	}

	/// <summary>A check box; its value is whether it is checked.</summary>
	public class CheckBox : WebControl, IValueControl
	{
		public string Text { get; set; }
		public bool Checked { get; set; }

		public object Value
		{
			get { return Checked; }
			set { Checked = (bool)value; }
		}
	}

	/// <summary>A colour picker; its value is the colour.</summary>
	public class ColorSelector : WebControl, IValueControl
	{
		public Color ColorValue { get; set; }

		public object Value
		{
			get { return ColorValue; }
			set { ColorValue = (Color)value; }
		}
	}

	/// <summary>Controls laid out in rows.</summary>
	public class GroupArea : WebControl
	{
		public GroupArea()
		{
			PositionedControls = new ControlRows(this);
		}

		public ControlRows PositionedControls { get; private set; }
	}

	/// <summary>The rows of a group area.</summary>
	public class ControlRows
	{
		private readonly Control m_oOwner;

		public ControlRows(Control oOwner)
		{
			m_oOwner = oOwner;
		}

		/// <summary>Puts the control on a new row of the area.</summary>
		public void AddControlRow(Control oControl)
		{
			m_oOwner.Controls.Add(oControl);
		}
	}

	/// <summary>Tabs, one page shown at a time.</summary>
	public class TabPane : WebControl
	{
		public TabPane()
		{
			Pages = new TabPageCollection(this);
		}

		public TabPageCollection Pages { get; private set; }
		public TabPage Current { get; set; }
	}

	/// <summary>The pages of a tab pane.</summary>
	public class TabPageCollection
	{
		private readonly Control m_oOwner;

		public TabPageCollection(Control oOwner)
		{
			m_oOwner = oOwner;
		}

		public TabPage this[int iIndex]
		{
			get { return m_oOwner.Controls.OfType<TabPage>().ElementAt(iIndex); }
		}

		public void Remove(TabPage oPage)
		{
			m_oOwner.Controls.Remove(oPage);
		}
	}

	/// <summary>A tab page, whose content is a view loaded into it.</summary>
	public class TabPage : WebControl
	{
		public bool ForceReload { get; set; }

		/// <summary>Loads an .ascx view into the page.</summary>
		public Result LoadContent(string sUrl)
		{
			string sPath = VisualApplet.MapPath(sUrl);
			if (!File.Exists(sPath))
			{
				return new Result(this, 1, ResultSeverity.Error, string.Format("View \"{0}\" was not found.", sUrl));
			}
			Controls.Add(Welririx.UI.Controls.ViewLoader.Load(sPath));
			return Result.Success;
		}
	}

	/// <summary>A drop-down list; its value is the selected item's value.</summary>
	public class DropDownBox : WebControl, IValueControl
	{
		public DropDownBox()
		{
			Items = new List<DropDownItem>();
		}

		public List<DropDownItem> Items { get; private set; }
		public string SelectedValue { get; set; }

		public object Value
		{
			get { return SelectedValue; }
			set { SelectedValue = (string)value; }
		}
	}

	public class DropDownItem
	{
		public DropDownItem(string sText, string sValue)
		{
			Text = sText;
			Value = sValue;
		}

		public string Text { get; private set; }
		public string Value { get; private set; }
	}

	/// <summary>A month calendar's selection, the six weeks shown, and the range the browser asks for.</summary>
	public class CalendarState
	{
		public DateTime Selection { get; private set; }
		public DateTime BeginDisplayRange { get; private set; }
		public DateTime EndDisplayRange { get; private set; }
		public DateTime BeginNeededRange { get; private set; }
		public DateTime EndNeededRange { get; private set; }

		/// <summary>Selects a day; moving to another month asks for the six weeks then shown.</summary>
		public void Select(DateTime dtDay)
		{
			bool bOtherMonth = BeginDisplayRange != DateTime.MinValue && (dtDay.Year != Selection.Year || dtDay.Month != Selection.Month);
			Selection = dtDay.Date;
			DateTime dtFirst = new DateTime(dtDay.Year, dtDay.Month, 1);
			BeginDisplayRange = dtFirst.AddDays(-(int)dtFirst.DayOfWeek);
			EndDisplayRange = BeginDisplayRange.AddDays(42);
			BeginNeededRange = bOtherMonth ? BeginDisplayRange : DateTime.MinValue;
			EndNeededRange = bOtherMonth ? EndDisplayRange : DateTime.MinValue;
		}
	}

	/// <summary>A month calendar; its value is its state.</summary>
	public class MonthlyCalendar : WebControl, IValueControl
	{
		public MonthlyCalendar()
		{
			State = new CalendarState();
		}

		public CalendarState State { get; private set; }

		public DateTime InitiallySelectedDate
		{
			set { State.Select(value); }
		}

		public object Value
		{
			get { return State; }
			set { State = (CalendarState)value; }
		}
	}

	/// <summary>A map; its value is the map state. Its licence is always refused.</summary>
	public class Map : WebControl, IValueControl
	{
		public static bool HasLicense(IAccessUser oUser)
		{
			return false;
		}

		public object Value { get; set; }
	}

	/// <summary>A grid of rows; its value is its state.</summary>
	public class Grid : WebControl, IValueControl
	{
		public Grid()
		{
			Columns = new List<GridColumn>();
			State = new GridState();
		}

		public string SortColumn { get; set; }
		public string EmptyMessage { get; set; }
		public string KeyColumn { get; set; }
		public List<GridColumn> Columns { get; private set; }
		public GridState State { get; private set; }

		public object Value
		{
			get { return State; }
			set { State = (GridState)value; }
		}
	}

	/// <summary>A grid column bound to a data column.</summary>
	public class GridColumn
	{
		public GridColumn(string sName, string sDataColumn)
		{
			Name = sName;
			DataColumn = sDataColumn;
		}

		public string Name { get; private set; }
		public string DataColumn { get; private set; }
		public bool HideAlways { get; set; }
		public string DisplayName { get; set; }
		public string ZoomColumn { get; set; }
		public string ZoomRule { get; set; }
		public EditBox.TextFormats Format { get; set; }
		public Unit Width { get; set; }
	}

	/// <summary>A grid's rows and selection.</summary>
	public class GridState
	{
		public GridState()
		{
			Rows = new List<GridRow>();
		}

		public List<GridRow> Rows { get; private set; }

		public List<GridRow> SelectedRows
		{
			get { return Rows.FindAll(oRow => oRow.Selected); }
		}

		/// <summary>Gives the grid the table's rows.</summary>
		public Result AddData(DataTable oData)
		{
			Rows = oData.Rows.Cast<DataRow>().Select(oRow => new GridRow(oData.Columns.Cast<DataColumn>()
				.Select(oColumn => new GridCell(oColumn.ColumnName, oRow[oColumn] == DBNull.Value ? null : oRow[oColumn])).ToList())).ToList();
			return Result.Success;
		}
	}

	public class GridRow
	{
		public GridRow(List<GridCell> oCells)
		{
			Cells = oCells;
		}

		public List<GridCell> Cells { get; private set; }
		public bool Selected { get; set; }
	}

	public class GridCell
	{
		public GridCell(string sColumn, object oValue)
		{
			Column = sColumn;
			Value = oValue;
		}

		public string Column { get; private set; }
		public object Value { get; private set; }
	}

	/// <summary>The to-do list's menu commands.</summary>
	public class MenuCommandCollection : List<string>
	{
	}

	/// <summary>Fills a month calendar with summary items and holidays of a range.</summary>
	public class CmdCalendarPopulate : ClientCommand
	{
		public CmdCalendarPopulate(string sControlId, DateTime dtBegin, DateTime dtEnd)
			: base(sControlId)
		{
			Items = new CalendarItemCollection(dtBegin, dtEnd);
		}

		public CalendarItemCollection Items { get; private set; }
		public bool ClearAllFirst { get; set; }

		public override string Script
		{
			get
			{
				Func<SummaryCalendarItem, string> oQuote = oItem => string.Format("{{day:{0},text:{1}}}",
					JSUtils.Quote(oItem.Day.ToString("yyyy-MM-dd")), JSUtils.Quote(oItem.Text));
				return string.Format("{{begin:{0},end:{1},clearAllFirst:{2},items:[{3}],holidays:[{4}]}}",
					JSUtils.Quote(Items.BeginRange.ToString("yyyy-MM-dd")), JSUtils.Quote(Items.EndRange.ToString("yyyy-MM-dd")),
					ClearAllFirst.ToString().ToLower(), string.Join(",", Items.Items.Select(oQuote)), string.Join(",", Items.Holidays.Select(oQuote)));
			}
		}
	}

	/// <summary>Shows a tab of a tab pane.</summary>
	public class CmdSetCurrentTab : ClientCommand
	{
		private readonly string m_sTabId;

		public CmdSetCurrentTab(string sControlId, string sTabId)
			: base(sControlId)
		{
			m_sTabId = sTabId;
		}

		public override string Script
		{
			get { return JSUtils.Quote(m_sTabId); }
		}
	}
}

namespace Welririx.Utilities
{
	/// <summary>Script helpers.</summary>
	public static class JSUtils
	{
		/// <summary>The text as a quoted script string; null as null.</summary>
		public static string Quote(string sText)
		{
			return sText == null ? "null" : "\"" + sText.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";
		}
	}
}

namespace Welririx.GISLib
{
	/// <summary>A business component with a place on the map.</summary>
	public interface IGISComponent : Welririx.Core.Business.IComponent
	{
	}
}

namespace Welririx.GIS
{
	/// <summary>Stand-in for the map renderer: keeps the map state it is given.</summary>
	public class MapApplication
	{
		public MapApplication(IAccessUser oUser)
		{
		}

		public MapState State { get; private set; }

		/// <summary>A new map state for the context, with the GIS components to show.</summary>
		public Result InitMapState(string sContext, string sQueryString, List<Welririx.Core.Business.IComponent> oComponents, bool bZoomToFit)
		{
			State = new MapState(sContext, oComponents);
			return Result.Success;
		}
	}

	/// <summary>What a map shows: its context, GIS components and the browser's markers.</summary>
	public class MapState
	{
		public MapState(string sContext, List<Welririx.Core.Business.IComponent> oComponents)
		{
			Context = sContext;
			Components = oComponents;
			ClientMarkers = new List<Welririx.Core.Business.IComponent>(oComponents);
		}

		public string Context { get; private set; }
		public List<Welririx.Core.Business.IComponent> Components { get; private set; }
		public List<Welririx.Core.Business.IComponent> ClientMarkers { get; private set; }

		public void ClearClientMarkers()
		{
			ClientMarkers.Clear();
		}
	}
}
