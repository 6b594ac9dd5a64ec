// Stand-in for the platform's applet runtime: applets opened by moniker for a signed-in user, their
// state, views, child applets, modal windows and message boxes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Web.UI;
using Welririx.Common;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Appletization;
using Welririx.Core.RightsManager;
using Welririx.UI.Base;
using Welririx.UI.Controls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Page = Welririx.UI.Web.Controls.Page;

namespace Welririx.UI.Web.Events
{
	/// <summary>Called when a modal child closes or a message box is closed.</summary>
	public delegate Result AppletCallback(params object[] oArgs);
}

namespace Welririx.Core.Appletization
{
	/// <summary>A signed-in user's session: the open views, message boxes, and what the applets sent back.</summary>
	public class AppletSession
	{
		public AppletSession(IAccessUser oUser)
		{
			User = oUser;
			Views = new List<VisualApplet>();
			MessageBoxes = new List<AppletCallback>();
			Sent = new List<object>();
		}

		public IAccessUser User { get; private set; }

		/// <summary>The open views: the applet first, then its modal windows.</summary>
		public List<VisualApplet> Views { get; private set; }

		/// <summary>The callbacks of the open message boxes (null where there is none).</summary>
		public List<AppletCallback> MessageBoxes { get; private set; }

		/// <summary>What the applets sent back to the browser: page commands and notices.</summary>
		public List<object> Sent { get; private set; }

		/// <summary>The view the user is on: the open modal window, else the applet.</summary>
		public VisualApplet Current
		{
			get { return Views.LastOrDefault(); }
		}

		/// <summary>Opens an applet by moniker: InitView, then renders its page.</summary>
		public Result Open(string sMoniker, out VisualApplet oApplet)
		{
			Result oResult = VisualApplet.Create(sMoniker, this, out oApplet);
			if (oResult.IsSuccess)
			{
				Views.Add(oApplet);
				oResult = oApplet.InitView();
			}
			if (oResult.IsSuccess)
			{
				oResult = oApplet.Render();
			}
			return oResult;
		}

		/// <summary>The user closes the first open message box; its callback runs.</summary>
		public Result CloseMessageBox()
		{
			if (MessageBoxes.Count == 0)
			{
				return new Result(this, 1, ResultSeverity.Error, "No message box is open.");
			}
			AppletCallback oCallback = MessageBoxes[0];
			MessageBoxes.RemoveAt(0);
			Sent.Add("message box closed");
			return oCallback == null ? Result.Success : oCallback();
		}
	}
}

namespace Welririx.UI.Web
{
	/// <summary>The context of the current request.</summary>
	public class ViewContext
	{
		/// <summary>The control that raised the rule.</summary>
		public string SourceID { get; set; }
	}

	/// <summary>Names a child applet by its ID and moniker.</summary>
	public class VisualDelegate
	{
		public VisualDelegate(string sId, string sMoniker)
		{
			Id = sId;
			Moniker = sMoniker;
		}

		public VisualDelegate(string sId, string sMoniker, object oReserved1, object oReserved2)
			: this(sId, sMoniker)
		{
		}

		public string Id { get; private set; }
		public string Moniker { get; private set; }
	}

	/// <summary>A script file that a page includes.</summary>
	public class ScriptFileReference
	{
		public ScriptFileReference(string sPath, string sName)
		{
			Path = sPath;
			Name = sName;
		}

		public string Path { get; private set; }
		public string Name { get; private set; }
	}

	/// <summary>Locates the platform's script files.</summary>
	public static class ScriptSourceLocator
	{
		public static string Path(string sKey, bool bDebug)
		{
			return string.Format("~/Scripts/{0}{1}.js", sKey, bDebug ? ".debug" : "");
		}
	}

	/// <summary>A provider for the platform's to-do list.</summary>
	public interface IToDoList
	{
		Result InitializeToDoListGrid(Grid oGrid, IAccessUser oUser, StringDictionary oParameters);
	}

	/// <summary>A server-side applet behind a page.</summary>
	public class VisualApplet
	{
		private readonly Dictionary<string, object> m_oState = new Dictionary<string, object>();
		private readonly Dictionary<string, VisualApplet> m_oChildren = new Dictionary<string, VisualApplet>();
		private AppletCallback m_oCallback;
		private string m_sViewPage;

		public AppletSession Session { get; private set; }
		public IAccessUser CurrentUser
		{
			get { return Session.User; }
		}

		public string PagePath
		{
			get { return "~/ScheduleCalendar"; }
		}

		public Page Page { get; private set; }
		public ViewContext VContext { get; private set; }

		/// <summary>A file of the web folder: "~/" is the folder the platform runs from.</summary>
		public static string MapPath(string sUrl)
		{
			return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sUrl.TrimStart('~', '/'));
		}

		/// <summary>Creates an applet by its full class name for the session's user.</summary>
		public static Result Create(string sMoniker, AppletSession oSession, out VisualApplet oApplet)
		{
			Type oType = FindType(sMoniker);
			oApplet = oType == null ? null : Activator.CreateInstance(oType) as VisualApplet;
			if (oApplet == null)
			{
				return new Result(null, 1, ResultSeverity.Error, string.Format("Unknown applet \"{0}\".", sMoniker));
			}
			oApplet.Session = oSession;
			oApplet.VContext = new ViewContext();
			return Result.Success;
		}

		/// <summary>A class of the loaded assemblies by its full name, or null.</summary>
		public static Type FindType(string sName)
		{
			return AppDomain.CurrentDomain.GetAssemblies().Select(oAssembly => oAssembly.GetType(sName)).FirstOrDefault(oFound => oFound != null);
		}

		protected virtual string PageUrl
		{
			get { return null; }
		}

		public virtual Result InitView()
		{
			return Result.Success;
		}

		protected virtual Result InitialLoad()
		{
			return Result.Success;
		}

		protected virtual void CleanUpStateSettings()
		{
		}

		/// <summary>Loads the view page (an empty page where none is set), then runs InitialLoad.</summary>
		public Result Render()
		{
			Page = m_sViewPage == null ? new Page() : (Page)ViewLoader.Load(MapPath(m_sViewPage));
			Page.Applet = this;
			return InitialLoad();
		}

		public Result SetViewPage(string sUrl)
		{
			m_sViewPage = sUrl;
			return Page == null ? Result.Success : Render();
		}

		public object GetStateValue(string sKey)
		{
			object oValue;
			m_oState.TryGetValue(sKey, out oValue);
			return oValue;
		}

		public void SaveStateValue(string sKey, object oValue)
		{
			m_oState[sKey] = oValue;
		}

		public void ClearStateValue(string sKey)
		{
			m_oState.Remove(sKey);
		}

		/// <summary>The controls below the parent, each before its own children: the view's and those added by code.</summary>
		public static IEnumerable<Control> AllControls(Control oParent)
		{
			foreach (Control oChild in oParent.Controls)
			{
				yield return oChild;
				foreach (Control oDescendant in AllControls(oChild))
				{
					yield return oDescendant;
				}
			}
		}

		/// <summary>A control by its decorated or plain ID, or null.</summary>
		public Control FindControl(string sId)
		{
			return Page == null ? null : AllControls(Page).FirstOrDefault(oControl => oControl.UniqueID == sId || oControl.ID == sId);
		}

		public string GetDecoratedName(string sId)
		{
			Control oControl = FindControl(sId);
			return oControl == null ? sId : oControl.UniqueID;
		}

		/// <summary>A control's value; for an ID without a control, the value last set for it.</summary>
		public object GetControlValue(string sId)
		{
			IValueControl oControl = FindControl(sId) as IValueControl;
			return oControl != null ? oControl.Value : Page.PostedValues.ContainsKey(sId) ? Page.PostedValues[sId] : null;
		}

		public Result SetControlValue(string sId, object oValue)
		{
			IValueControl oControl = FindControl(sId) as IValueControl;
			if (oControl != null)
			{
				oControl.Value = oValue;
			}
			else
			{
				Page.PostedValues[sId] = oValue;
			}
			return Result.Success;
		}

		/// <summary>Every value of the page by decorated ID.</summary>
		public Dictionary<string, object> ControlValues
		{
			get
			{
				Dictionary<string, object> oValues = new Dictionary<string, object>(Page.PostedValues);
				foreach (Control oControl in AllControls(Page).Where(oFound => oFound is IValueControl))
				{
					oValues[oControl.UniqueID] = ((IValueControl)oControl).Value;
				}
				return oValues;
			}
		}

		/// <summary>The value of the first decorated ID that contains the text.</summary>
		public object GetControlValContaining(string sText)
		{
			return ControlValues.Where(oEntry => oEntry.Key.Contains(sText)).Select(oEntry => oEntry.Value).FirstOrDefault();
		}

		/// <summary>A string of the applet class's resources, formatted with the arguments.</summary>
		public string LoadLocalString(string sKey, params string[] oArgs)
		{
			string sText = new ResourceManager(GetType().FullName, GetType().Assembly).GetString(sKey) ?? sKey;
			return oArgs.Length == 0 ? sText : string.Format(sText, oArgs);
		}

		public Result LoadLocalString(ref string sText, string sKey, string[] oArgs)
		{
			sText = LoadLocalString(sKey, oArgs);
			return Result.Success;
		}

		public object NewComponent(string sMoniker)
		{
			return ServerApplication.NewComponent(sMoniker, CurrentUser);
		}

		public bool HasRight(RightsGen eRight)
		{
			return DataStore.Current.HasRight(CurrentUser.UserName, eRight.ToString());
		}

		public Result CloseView()
		{
			return Close("view closed: ");
		}

		private Result Close(string sNotice)
		{
			Session.Sent.Add(sNotice + GetType().FullName);
			Session.Views.Remove(this);
			CleanUpStateSettings();
			return Result.Success;
		}

		/// <summary>Closes this modal window, then runs the parent's callback.</summary>
		public Result CloseModalView()
		{
			DefaultCancelRule();
			return m_oCallback == null ? Result.Success : m_oCallback();
		}

		/// <summary>Closes this modal window without the callback.</summary>
		public Result DefaultCancelRule()
		{
			return Close("window closed: ");
		}

		/// <summary>Opens this applet's page in a modal window.</summary>
		public Result OpenModalWindow(string sUrl, int iHeight, int iWidth, string sTitle)
		{
			Session.Sent.Add("window opened: " + sTitle);
			Session.Views.Add(this);
			m_sViewPage = sUrl;
			return Render();
		}

		public Result OpenMessageBox(string sText)
		{
			return OpenMessageBox(sText, null);
		}

		public Result OpenMessageBox(string sText, AppletCallback oCallback)
		{
			Session.Sent.Add("message box: " + sText);
			Session.MessageBoxes.Add(oCallback);
			return Result.Success;
		}

		public virtual Result DefaultPrintRule(string sPageName)
		{
			Session.Sent.Add("print: " + sPageName);
			return Result.Success;
		}

		/// <summary>Creates a child applet by moniker, gives it an ID, and runs its InitView.</summary>
		public Result AddChildApplet(string sMoniker, ref string sChildId, object oReserved1, object oReserved2, object oReserved3)
		{
			VisualApplet oChild;
			Result oResult = Create(sMoniker, Session, out oChild);
			if (oResult.IsSuccess)
			{
				sChildId = string.Format("{0}_{1}", sMoniker, m_oChildren.Count);
				m_oChildren[sChildId] = oChild;
				oResult = oChild.InitView();
			}
			return oResult;
		}

		/// <summary>Calls a child's public method by name with the arguments.</summary>
		public Result CallChildApplet(VisualDelegate oTarget, string sMethod, params object[] oArgs)
		{
			VisualApplet oChild;
			if (!m_oChildren.TryGetValue(oTarget.Id ?? "", out oChild))
			{
				return new Result(this, 1, ResultSeverity.Error, string.Format("Unknown child applet \"{0}\".", oTarget.Id));
			}
			return Invoke(oChild, sMethod, oArgs);
		}

		/// <summary>Opens a child by moniker and calls its InitView with the arguments; the callback runs when it closes.</summary>
		public Result CallChildApplet(string sMoniker, AppletCallback oCallback, params object[] oArgs)
		{
			VisualApplet oChild;
			Result oResult = Create(sMoniker, Session, out oChild);
			if (oResult.IsSuccess)
			{
				oChild.m_oCallback = oCallback;
				oResult = Invoke(oChild, "InitView", oArgs);
			}
			return oResult;
		}

		/// <summary>Calls an applet's public method, with as many parameters as arguments, by name.</summary>
		public static Result Invoke(VisualApplet oApplet, string sMethod, object[] oArgs)
		{
			MethodInfo oMethod = oApplet.GetType().GetMethods().FirstOrDefault(oFound => oFound.Name == sMethod && oFound.GetParameters().Length == oArgs.Length);
			if (oMethod == null)
			{
				return new Result(oApplet, 1, ResultSeverity.Error, string.Format("Unknown rule \"{0}\".", sMethod));
			}
			try
			{
				return (Result)oMethod.Invoke(oApplet, oArgs);
			}
			catch (TargetInvocationException oException)
			{
				ExceptionDispatchInfo.Capture(oException.InnerException).Throw();
				throw;
			}
		}
	}

	/// <summary>An applet contained in another.</summary>
	public class ContainedVisualApplet : VisualApplet
	{
	}

	/// <summary>An applet opened by another.</summary>
	public class ChildVisualApplet : VisualApplet
	{
	}
}
