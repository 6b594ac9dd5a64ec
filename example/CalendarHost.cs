/*
 * Drives an applet session from the console. It signs in the user named by the first argument and
 * opens an applet by moniker, the schedule calendar by default. It then turns each typed line into
 * a browser action: "ok" closes a message box, "show" prints controls, "set ID TEXT" gives a
 * control a value, and any other word calls a rule on the current view. Every action goes through
 * Run, which prints and then clears what the applets sent back, so each command's output follows
 * its echoed line.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Appletization;
using Welririx.GIS;
using Welririx.UI.Base;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace CalendarHost
{
	/// <summary>
	/// The host's part: signs a user in, opens an applet, and plays the browser on typed lines.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] oArgs)
		{
			// With no user name, the usage line is printed and the exit code is 2; a failed
			// sign-in exits with 1.
			if (oArgs.Length < 1)
			{
				Console.WriteLine("usage: CalendarHost.exe USER [MONIKER]");
				return 2;
			}
			// Loads the module, so that its applets can be opened by moniker.
			typeof(Welririx.Core.Scheduling.ScheduleCalendarApplet).ToString();

			IAccessUser oUser;
			Result oResult = AccessUser.SignIn(oArgs[0], out oUser);
			if (oResult.HasFailed)
			{
				Console.WriteLine("error: " + oResult.Message);
				return 1;
			}
			AppletSession oSession = new AppletSession(oUser);
			// Open creates the applet, runs InitView, then renders its page. An applet that also
			// implements IToDoList is given a grid named gdToDo on its page, as the platform's
			// to-do list would.
			Run(oSession, delegate
			{
				VisualApplet oApplet;
				Result oOpened = oSession.Open(oArgs.Length > 1 ? oArgs[1] : "Welririx.Core.Scheduling.ScheduleCalendarApplet", out oApplet);
				IToDoList oToDoList = oApplet as IToDoList;
				if (oOpened.IsSuccess && oToDoList != null)
				{
					// Plays the platform's to-do list: gives the applet its grid.
					Grid oGrid = new Grid();
					oGrid.ID = "gdToDo";
					oApplet.Page.Controls.Add(oGrid);
					oOpened = oToDoList.InitializeToDoListGrid(oGrid, oUser, new StringDictionary());
				}
				return oOpened;
			});

			string sLine;
			while ((sLine = Console.ReadLine()) != null)
			{
				string[] oWords = sLine.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				// The view is read again for every line, so a modal window opened by one command
				// becomes the target of the next, until it closes.
				VisualApplet oView = oSession.Current;
				if (oWords.Length == 0)
				{
					continue;
				}
				Console.WriteLine("> " + sLine.Trim());
				// "ok" is checked before the view, so a message box can still be closed when no
				// view is open.
				if (oWords[0] == "ok")
				{
					Run(oSession, oSession.CloseMessageBox);
				}
				else if (oView == null)
				{
					Console.WriteLine("no view is open");
				}
				else if (oWords[0] == "show")
				{
					Run(oSession, () => Show(oView, oWords.Length > 1 ? oWords[1] : null));
				}
				else if (oWords[0] == "set" && oWords.Length > 1)
				{
					// The words after the ID are joined with single spaces, so "set txtNote  a
					// b" sets "a b".
					Run(oSession, () => Set(oView, oWords[1], string.Join(" ", oWords.Skip(2))));
				}
				else
				{
					Run(oSession, () => Raise(oView, oWords[0], oWords.Skip(1).ToArray()));
				}
			}
			// End of input ends the session with exit code 0.
			return 0;
		}

		/// <summary>
		/// Runs a step, then prints what the applets sent back and any failure; an exception is shown as an error.
		/// </summary>
		private static void Run(AppletSession oSession, Func<Result> oStep)
		{
			Result oResult = null;
			try
			{
				oResult = oStep();
			}
			catch (Exception oException)
			{
				// Reflection wraps a rule's exception in TargetInvocationException, so the inner
				// message is printed. The result stays null, so no "failed" line follows, but what
				// was sent before the throw is still printed.
				Console.WriteLine("error: " + (oException is TargetInvocationException ? oException.InnerException : oException).Message);
			}
			foreach (object oSent in oSession.Sent)
			{
				Console.WriteLine(oSent);
			}
			oSession.Sent.Clear();
			if (oResult != null && oResult.HasFailed)
			{
				Console.WriteLine("failed: " + oResult.Message);
			}
		}

		/// <summary>
		/// The user changes a control: the typed text is made into the control's value, and the control raises the next rule.
		/// </summary>
		private static Result Set(VisualApplet oView, string sId, string sText)
		{
			Control oControl = oView.FindControl(sId);
			IValueControl oValueControl = oControl as IValueControl;
			object oValue = oValueControl == null ? null : oValueControl.Value;
			// The control's UniqueID is recorded as the source, so the rule raised next can tell
			// which control changed; an unknown ID is kept as typed.
			oView.VContext.SourceID = oControl == null ? sId : oControl.UniqueID;
			if (oValue is CalendarState)
			{
				((CalendarState)oValue).Select(DateTime.Parse(sText));
				return Result.Success;
			}
			if (oValue is GridState)
			{
				List<GridRow> oRows = ((GridState)oValue).Rows;
				oRows.ForEach(oRow => oRow.Selected = false);
				// Rows are numbered from 1, as Show prints them: "set gdToDo 2" leaves only the
				// second row selected. A number out of range throws, and Run reports it.
				oRows[int.Parse(sText) - 1].Selected = true;
				return Result.Success;
			}
			// For an ID without a value control, SetControlValue keeps the value among the page's
			// posted values.
			return oView.SetControlValue(oView.VContext.SourceID, Parse(oValue, sText));
		}

		/// <summary>
		/// The text as a value of the type the control holds; text that does not read as that type stays text.
		/// </summary>
		private static object Parse(object oCurrent, string sText)
		{
			try
			{
				if (oCurrent is Color)
				{
					// Takes HTML colour text such as "#FF0000" or "Red".
					return ColorTranslator.FromHtml(sText);
				}
				// A null or string value keeps the text as it is; other types go through their
				// converter, so a check box takes "true".
				if (oCurrent != null && !(oCurrent is string))
				{
					return TypeDescriptor.GetConverter(oCurrent).ConvertFromString(sText);
				}
			}
			catch (Exception)
			{
			}
			// Text that the converter rejects is passed on unchanged.
			return sText;
		}

		/// <summary>
		/// The browser raises a rule: the applet's public method of that name, the words made into its parameter types.
		/// </summary>
		private static Result Raise(VisualApplet oView, string sRule, string[] oWords)
		{
			// Only public methods of that name that return Result are tried; the first whose
			// parameter count fits is called.
			foreach (MethodInfo oMethod in oView.GetType().GetMethods().Where(oFound => oFound.Name == sRule && oFound.ReturnType == typeof(Result)))
			{
				ParameterInfo[] oParameters = oMethod.GetParameters();
				bool bParams = oParameters.Length > 0 && oParameters.Last().IsDefined(typeof(ParamArrayAttribute), false);
				// With a params array last, there can be one word fewer than the parameters. For
				// Rule(int a, params string[] b), "Rule 3 x y" gives a=3 and b holds "x" and "y".
				if (oParameters.Length == oWords.Length || (bParams && oWords.Length >= oParameters.Length - 1))
				{
					object[] oArgs = oParameters.Select((oParameter, iIndex) => bParams && iIndex == oParameters.Length - 1
						? (object)oWords.Skip(iIndex).ToArray<object>()
						: TypeDescriptor.GetConverter(oParameter.ParameterType).ConvertFromString(oWords[iIndex])).ToArray();
					return (Result)oMethod.Invoke(oView, oArgs);
				}
			}
			// When no method fits, the error names the rule and the word count.
			return new Result(oView, 1, ResultSeverity.Error, string.Format("No rule {0} with {1} arguments.", sRule, oWords.Length));
		}

		/// <summary>
		/// Prints one control, or the title and every control of the view.
		/// </summary>
		private static Result Show(VisualApplet oView, string sId)
		{
			if (sId != null)
			{
				Control oControl = oView.FindControl(sId);
				// An ID with no control prints the value posted for it.
				Console.WriteLine(oControl == null ? sId + ": " + Format(oView.GetControlValue(sId)) : Describe(oControl));
				return Result.Success;
			}
			Console.WriteLine("title: " + oView.Page.HeaderTitle);
			// User controls are left out, but AllControls still descends into them, so their
			// controls are listed.
			foreach (Control oControl in VisualApplet.AllControls(oView.Page).Where(oFound => oFound.ID != null && !(oFound is UserControl)))
			{
				Console.WriteLine(Describe(oControl));
			}
			return Result.Success;
		}

		private static string Describe(Control oControl)
		{
			WebControl oWebControl = oControl as WebControl;
			// Gives the ID, the type, and "hidden" or "disabled" where they apply.
			string sText = string.Format("{0} ({1}){2}{3}:", oControl.UniqueID, oControl.GetType().Name,
				oControl.Visible ? "" : " hidden", oWebControl == null || oWebControl.Enabled ? "" : " disabled");
			if (oControl is Welririx.UI.Web.Controls.CheckBox)
			{
				Welririx.UI.Web.Controls.CheckBox oCheckBox = (Welririx.UI.Web.Controls.CheckBox)oControl;
				return string.Format("{0} [{1}] {2}", sText, oCheckBox.Checked ? "x" : " ", oCheckBox.Text);
			}
			if (oControl is DropDownBox)
			{
				DropDownBox oBox = (DropDownBox)oControl;
				// One item per line; "*" marks the selected value.
				return sText + string.Concat(oBox.Items.Select(oItem => string.Format("\n  {0} {1} = {2}", oItem.Value == oBox.SelectedValue ? "*" : " ", oItem.Value, oItem.Text)));
			}
			if (oControl is TabPane)
			{
				TabPane oPane = (TabPane)oControl;
				return sText + string.Concat(oPane.Controls.OfType<TabPage>().Select(oPage => " " + oPage.ID + (oPage == oPane.Current ? "*" : "")));
			}
			if (oControl is Grid)
			{
				Grid oGrid = (Grid)oControl;
				List<GridRow> oRows = oGrid.State.Rows;
				// Hidden columns are left out; rows are numbered from 1 with "*" on selected ones,
				// or the empty message is shown.
				return sText + " columns: " + string.Join(", ", oGrid.Columns.Where(oColumn => !oColumn.HideAlways).Select(oColumn => oColumn.DisplayName))
					+ (oRows.Count == 0 ? "\n  " + oGrid.EmptyMessage : string.Concat(oRows.Select((oRow, iIndex) => string.Format("\n  {0}{1}: {2}",
						oRow.Selected ? "*" : " ", iIndex + 1, string.Join(" | ", oRow.Cells.Select(oCell => oCell.Column + "=" + oCell.Value))))));
			}
			if (oControl is MonthlyCalendar)
			{
				CalendarState oState = ((MonthlyCalendar)oControl).State;
				return string.Format("{0} selected {1:yyyy-MM-dd}, shown {2:yyyy-MM-dd} to {3:yyyy-MM-dd}", sText, oState.Selection, oState.BeginDisplayRange, oState.EndDisplayRange);
			}
			IValueControl oValueControl = oControl as IValueControl;
			return oValueControl == null ? sText : sText + " " + Format(oValueControl.Value);
		}

		private static string Format(object oValue)
		{
			// A map state is summarised by counts; any other value goes through Convert.ToString,
			// which gives an empty string for null.
			MapState oMap = oValue as MapState;
			return oMap == null ? Convert.ToString(oValue)
				: string.Format("map {0}, {1} components, {2} markers", oMap.Context, oMap.Components.Count, oMap.ClientMarkers.Count);
		}
	}
}
