<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.CreateDump" %>
<html>
<head><title>Database conversion: create dump</title></head>
<body>
  <form id="mainForm" runat="server">
    <h1>Create an item dump</h1>
    <p>Database: <asp:DropDownList ID="lstDatabase" runat="server" /></p>
    <p>Item path: <asp:TextBox ID="txtItemPath" runat="server" Text="/sitecore/system/Field types" /></p>
    <p>File: <asp:TextBox ID="txtFileName" runat="server" Text="/App_Data/dump.txt" /></p>
    <asp:Button ID="btnGo" runat="server" Text="Create" OnClick="btnGo_Click" />
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
