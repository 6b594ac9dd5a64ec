<%@ Control Language="C#" %>
<wx:CheckBox ID="cbWeekdays" runat="server" Text="Weekdays only" />
<wx:EditBox ID="ebStartTime" runat="server" />
<wx:EditBox ID="ebEndTime" runat="server" />
<wx:EditBox ID="ebDuration" runat="server" />
<wx:ColorSelector ID="csAssigned" runat="server" />
<wx:ColorSelector ID="csStatic" runat="server" />
<wx:EditBox ID="ebSickLeaveType" runat="server" />
<wx:EditBox ID="ebVacationLeaveType" runat="server" />
