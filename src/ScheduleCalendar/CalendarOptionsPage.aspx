<%@ Page Language="C#" %>
<wx:TabPane ID="tpOptions" runat="server">
	<wx:TabPage ID="tabData" runat="server" />
	<wx:TabPage ID="tabWeekly" runat="server" />
</wx:TabPane>
