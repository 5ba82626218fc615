<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.ConvertMasters" %>
<html>
<head><title>Database conversion: convert masters to branches</title></head>
<body>
  <form id="form" runat="server">
    <h1>Convert masters to branches</h1>
    <asp:MultiView ID="mlvMain" runat="server">
      <asp:View ID="viewNoData" runat="server">
        <p>There is nothing to do: no selected content database.</p>
      </asp:View>
      <asp:View ID="viewMain" runat="server">
        <asp:CheckBoxList ID="cblDatabases" runat="server" />
        <asp:Button ID="GoButton" runat="server" Text="Convert" OnClick="GoButton_Clicked" />
        <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
      </asp:View>
    </asp:MultiView>
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
