<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.TransferArchives" %>
<html>
<head><title>Database conversion: transfer archives</title></head>
<body>
  <form id="mainForm" runat="server">
    <h1>Transfer archive databases</h1>
    <asp:MultiView ID="mlvMain" runat="server">
      <asp:View ID="viewConversion" runat="server">
        <asp:CheckBoxList ID="cblDatabases" runat="server" />
        <p>Database names in the archive entries and the databases they go to:</p>
        <table>
          <tr><td><asp:TextBox ID="originalDatabase1" runat="server" /></td><td><asp:DropDownList ID="lstTargetDatabase1" runat="server" /></td></tr>
          <tr><td><asp:TextBox ID="originalDatabase2" runat="server" /></td><td><asp:DropDownList ID="lstTargetDatabase2" runat="server" /></td></tr>
          <tr><td><asp:TextBox ID="originalDatabase3" runat="server" /></td><td><asp:DropDownList ID="lstTargetDatabase3" runat="server" /></td></tr>
          <tr><td><asp:TextBox ID="originalDatabase4" runat="server" /></td><td><asp:DropDownList ID="lstTargetDatabase4" runat="server" /></td></tr>
        </table>
        <p><asp:CheckBox ID="cbDeleteConverted" runat="server" Text="Delete converted entries" /></p>
        <p><asp:CheckBox ID="cbDeleteConflicted" runat="server" Text="Delete conflicting entries" /></p>
        <asp:Button ID="btnConvert" runat="server" Text="Transfer" OnClick="OnConvertClick" />
        <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
      </asp:View>
      <asp:View ID="viewNoData" runat="server">
        <p>There is nothing to do: no selected archive database.</p>
      </asp:View>
    </asp:MultiView>
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
