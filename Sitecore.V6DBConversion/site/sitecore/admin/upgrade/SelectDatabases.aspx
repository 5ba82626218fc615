<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.SelectDatabases" %>
<%@ Import Namespace="Sitecore.V6DBConversion.Processors" %>
<html>
<head><title>Database conversion: select databases</title></head>
<body>
  <form id="form1" runat="server">
    <h1>Select databases</h1>
    <table border="1">
      <tr><th>Convert</th><th>Database</th><th>State</th><th>Type</th><th></th></tr>
      <asp:Repeater ID="rptDatabases" runat="server" OnItemDataBound="rptDatabases_ItemDataBound">
        <ItemTemplate>
          <tr>
            <td><asp:CheckBox ID="cbSelected" runat="server" AutoPostBack="true" OnCheckedChanged="cbSelected_CheckedChanged" /></td>
            <td><asp:Label ID="lblDatabaseName" runat="server" /></td>
            <td><%# new DatabaseConversionProcessor(null).GetStatus(Sitecore.Configuration.Factory.GetDatabase((string)Container.DataItem)) %></td>
            <td><asp:DropDownList ID="lstType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstType_TextChanged" /></td>
            <td><asp:Label ID="lblAdditionadData" runat="server" /> <asp:DropDownList ID="lstData" runat="server" /></td>
          </tr>
        </ItemTemplate>
      </asp:Repeater>
    </table>
    <p>
      <input type="radio" id="rbnAutomaticConversion" name="conversion" runat="server" /><label for="rbnAutomaticConversion">Automatic conversion</label>
      <input type="radio" id="rbnManualConversion" name="conversion" runat="server" /><label for="rbnManualConversion">Manual conversion</label>
    </p>
    <asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
    <asp:Button ID="btnNext" runat="server" Text="Next" OnClick="btnNext_Click" />
  </form>
</body>
</html>
