<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.Login" %>
<html>
<head><title>Database conversion: sign in</title></head>
<body>
  <form id="form" runat="server">
    <h1>Sign in</h1>
    <p>User name: <asp:TextBox ID="txtUserName" runat="server" /></p>
    <p>Password: <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
    <p><asp:Button ID="btnLogin" runat="server" Text="Sign in" OnClick="btnLogin_Click" /></p>
    <p><asp:Label ID="lblMessage" runat="server" ForeColor="Red" /></p>
  </form>
</body>
</html>
