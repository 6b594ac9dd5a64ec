<%@ Control Language="C#" %>
<wx:GroupArea ID="_gbGroupArea" runat="server" />
<wx:GroupArea ID="labelArea" runat="server" />
