<%@ Control Language="C#" %>
<wx:MonthlyCalendar ID="MonthlyCalendar" runat="server" />
