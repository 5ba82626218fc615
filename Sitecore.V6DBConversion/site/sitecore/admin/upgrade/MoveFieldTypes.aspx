<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.MoveFieldTypes" %>
<html>
<head><title>Database conversion: move field type definitions</title></head>
<body>
  <form id="form" runat="server">
    <asp:MultiView ID="mlvMain" runat="server">
      <asp:View ID="viewMain" runat="server">
        <h1>Move field type definitions</h1>
        <asp:CheckBoxList ID="cblDatabases" runat="server" />
        <asp:Button ID="btnProcess" runat="server" Text="Move" OnClick="btnProcess_Click" />
        <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
        <p><a href="Main.aspx">Back to the steps</a></p>
      </asp:View>
      <asp:View ID="viewMainNoData" runat="server">
        <h1>Move field type definitions</h1>
        <p>There is nothing to do: no selected content database.</p>
        <p><a href="Main.aspx">Back to the steps</a></p>
      </asp:View>
      <asp:View ID="viewResponse" runat="server" />
    </asp:MultiView>
  </form>
</body>
</html>
