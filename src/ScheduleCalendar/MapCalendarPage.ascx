<%@ Control Language="C#" %>
<wx:DropDownBox ID="ddbMapView" runat="server" SelectedValue="Day" />
<wx:Map ID="mapView" runat="server" />
