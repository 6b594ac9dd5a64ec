<%@ Page Language="C#" Inherits="Welririx.Core.Scheduling.ScheduleCalendarPage" %>
<wx:NavigationBar ID="nbNavigation" runat="server">
	<wx:Button ID="button1" runat="server" />
	<wx:Button ID="button2" runat="server" />
</wx:NavigationBar>
<wx:DropDownBox ID="ddEmployee" runat="server" />
<wx:CheckBox ID="cbCompleted" runat="server" Text="Show completed" />
<wx:CheckBox ID="cbUnassigned" runat="server" Text="Show unassigned" />
<wx:CheckBox ID="cbOutlook" runat="server" Text="Show Outlook appointments" />
<wx:TabPane ID="tabPane" runat="server">
	<wx:TabPage ID="tabMonthly" runat="server" />
	<wx:TabPage ID="tabWeekly" runat="server" />
	<wx:TabPage ID="tabDaily" runat="server" />
	<wx:TabPage ID="tabMap" runat="server" />
</wx:TabPane>
