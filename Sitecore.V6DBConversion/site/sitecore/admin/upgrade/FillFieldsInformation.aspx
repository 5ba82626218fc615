<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.FillFieldsInformation" %>
<html>
<head><title>Database conversion: fill fields information</title></head>
<body>
  <form id="mainForm" runat="server">
    <h1>Dump the field types</h1>
    <p>Database: <asp:DropDownList ID="lstDatabase" runat="server" /></p>
    <p>File: <asp:TextBox ID="txtFileName" runat="server" Text="/App_Data/fields.txt" /></p>
    <asp:Button ID="btnGo" runat="server" Text="Create" OnClick="btnGo_Click" />
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
