<%@ Control Language="C#" %>
<asp:Panel ID="weekCalendar" runat="server" />
