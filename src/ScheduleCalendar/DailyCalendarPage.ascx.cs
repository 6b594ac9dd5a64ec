namespace ScheduleCalendar
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Welririx.UI.Web.Controls;
	using Welririx.Core.Scheduling;
	using Welririx.Utilities;

	/// <summary>
	///		Summary description for DailyCalendarPage.
	/// </summary>
	public class DailyCalendarPage : System.Web.UI.UserControl
	{
		protected Grid gdDaily;
		protected GridColumn colTime;
		protected GridColumn gridColumn1;
		protected GridColumn colType;
		protected GridColumn colEndTime;
		protected GridColumn colPriority;
		protected GridColumn colEmployee;
		protected TextTemplate TextTemplate1;
		protected Welririx.UI.Web.Controls.Label ebDateEntry;
		protected GridColumn colDescription;

		private void Page_Load(object sender, System.EventArgs e)
		{

		}

		#region Web Form Designer generated code
		/// <summary>
		/// Runs the designer wiring before the base class raises Init, so the Load handler is in
		/// place before Load fires.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Calling the base last still lets the base class raise the Init event as usual.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
