<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.InstallUpdatePackage" %>
<html>
<head><title>Database conversion: install the update package</title></head>
<body>
  <form id="form" runat="server">
    <h1>Install the update package</h1>
    <asp:CheckBoxList ID="cblDatabases" runat="server" />
    <asp:Button ID="btnInstallPackage" runat="server" Text="Install" OnClick="btnInstallPackage_Click" />
    <asp:Button ID="btnExecutePostAction" runat="server" Text="Execute post actions" Visible="false" />
    <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
