<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.Cleanup" %>
<html>
<head><title>Database conversion: clean up databases</title></head>
<body>
  <form id="mainForm" runat="server">
    <h1>Clean up databases</h1>
    <asp:MultiView ID="mlvMain" runat="server">
      <asp:View ID="viewMain" runat="server">
        <h2>Masters</h2>
        <asp:CheckBoxList ID="cblDatabases1" runat="server" />
        <asp:Button ID="btnMaster" runat="server" Text="Clean up masters" OnClick="btnMaster_Click" />
        <h2>Security</h2>
        <asp:CheckBoxList ID="cblDatabases2" runat="server" />
        <asp:Button ID="btnCleanSecurity" runat="server" Text="Clean up security" OnClick="CleanSecurity_Click" />
      </asp:View>
      <asp:View ID="viewNoData" runat="server">
        <p>There is nothing to do: no converted or selected content database.</p>
      </asp:View>
    </asp:MultiView>
    <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
