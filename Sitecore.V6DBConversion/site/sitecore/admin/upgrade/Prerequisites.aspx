<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.CMT.sitecore.admin.upgrade.Prerequisites" %>
<html>
<head><title>Prerequisites</title></head>
<body>
  <form id="form1" runat="server">
    <h1>Prerequisites</h1>
  </form>
</body>
</html>
