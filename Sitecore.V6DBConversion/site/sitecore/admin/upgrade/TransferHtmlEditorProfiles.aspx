<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.TransferHtmlEditorProfiles" %>
<html>
<head><title>Database conversion: transfer HTML editor profiles</title></head>
<body>
  <form id="mainForm" runat="server">
    <h1>Transfer HTML editor profiles</h1>
    <asp:MultiView ID="mlvMain" runat="server">
      <asp:View ID="viewMain" runat="server">
        <asp:RadioButtonList ID="lstDatabases" runat="server" />
        <asp:Button ID="btnCopyProfiles" runat="server" Text="Copy profiles" OnClick="CopyProfiles" />
        <asp:Button ID="btnRemove" runat="server" Text="Remove profiles" OnClick="RemoveProfiles" />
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
