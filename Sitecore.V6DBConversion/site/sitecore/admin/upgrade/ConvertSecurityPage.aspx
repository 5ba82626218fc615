<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.ConvertSecurityPage" %>
<html>
<head><title>Database conversion: convert security</title></head>
<body>
  <form id="mainForm" runat="server">
    <h1>Convert security</h1>
    <asp:MultiView ID="mlvMain" runat="server">
      <asp:View ID="viewMain" runat="server">
        <h2>Security accounts</h2>
        <asp:CheckBoxList ID="cblSecurityDatabases" runat="server" />
        <asp:CheckBox ID="cbDomainClearing" runat="server" Text="Delete the domain's accounts first" /><br />
        <asp:CheckBox ID="cbPreserveIds" runat="server" Text="Keep the users' IDs" /><br />
        <asp:CheckBox ID="cbAddClientUserRole" runat="server" Text="Add the users to the client users role" /><br />
        <asp:Button ID="btnConvertAccounts" runat="server" Text="Transfer accounts" OnClick="ConvertAccounts_Click" />
        <h2>Security field</h2>
        <asp:CheckBoxList ID="cblContentDatabases" runat="server" />
        <asp:Button ID="btnConvertSecurityField" runat="server" Text="Convert security field" OnClick="ConvertSecurityField_Click" />
      </asp:View>
      <asp:View ID="viewNoData" runat="server">
        <p>There is nothing to do: no selected security or content database.</p>
      </asp:View>
    </asp:MultiView>
    <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
