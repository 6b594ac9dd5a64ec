<%@ Control Language="C#" Inherits="ScheduleCalendar.DailyCalendarPage" %>
<wx:Label ID="ebDateEntry" runat="server" />
<wx:Grid ID="gdDaily" runat="server" />
