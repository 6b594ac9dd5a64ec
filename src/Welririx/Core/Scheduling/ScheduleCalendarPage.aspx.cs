using System;
using System.Web;
using System.ComponentModel;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Scheduling
{
	public class ScheduleCalendarPage : Welririx.UI.Web.Controls.Page
	{
    /// <summary>
    /// Protected fields are bound to the markup controls with the same IDs.
    /// </summary>
    protected Welririx.UI.Web.Controls.DropDownBox ddEmployee;
    protected Welririx.UI.Web.Controls.TabPane tabPane;
    protected Welririx.UI.Web.Controls.NavigationBar nbNavigation;
    protected Welririx.UI.Web.Controls.Button button2;
    protected Welririx.UI.Web.Controls.Button button1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			// Runs before base.OnInit so the header title and Load handler are already set when
			// the base page's own initialization runs.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
      HeaderTitle = "Schedule Calendar";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
