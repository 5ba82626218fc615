<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.UpdateFields" %>
<html>
<head><title>Database conversion: update fields</title></head>
<body>
  <form id="mainForm" runat="server">
    <h1>Update fields</h1>
    <asp:MultiView ID="mlvMain" runat="server">
      <asp:View ID="viewMain" runat="server">
        <asp:CheckBoxList ID="cblDatabases" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="Update" OnClick="Go" />
      </asp:View>
      <asp:View ID="viewNoData" runat="server">
        <p>There is nothing to do: no selected content database.</p>
      </asp:View>
    </asp:MultiView>
    <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
