<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.ConvertStructure" %>
<html>
<head><title>Database conversion: convert database structure</title></head>
<body>
  <form id="mainForm" runat="server">
    <h1>Convert database structure</h1>
    <asp:MultiView ID="mlvMain" runat="server">
      <asp:View ID="viewNothingToConvert" runat="server">
        <p>There is nothing to convert: every selected database is converted.</p>
      </asp:View>
      <asp:View ID="viewConvert" runat="server">
        <p>These databases will be converted:</p>
        <asp:BulletedList ID="lstDatabases" runat="server" />
        <asp:Button ID="btnConvert" runat="server" Text="Convert" OnClick="btnConvert_Click" />
      </asp:View>
      <asp:View ID="viewConversion" runat="server">
        <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
      </asp:View>
    </asp:MultiView>
    <p><a href="Main.aspx">Back to the steps</a></p>
  </form>
</body>
</html>
