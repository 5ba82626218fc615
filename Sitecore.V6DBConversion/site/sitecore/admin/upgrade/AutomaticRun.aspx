<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.sitecore.admin.upgrade.AutomaticRun" %>
<html>
<head>
  <title>Database conversion: automatic run</title>
  <style type="text/css">
    .selectedStep { font-weight: bold; background-color: #ffffc0; }
    .checkedStep { color: green; }
    .failedStep { color: red; font-weight: bold; }
  </style>
</head>
<body>
  <form id="form" runat="server">
    <h1>Automatic conversion</h1>
    <div id="divSteps" runat="server">
      <div id="divConvertStructure" runat="server">1. Convert database structure</div>
      <div id="divConvertArchive" runat="server">2. Transfer archive databases</div>
      <div id="divConvertAccounts" runat="server">3. Transfer security accounts</div>
      <div id="divConvertSF" runat="server">4. Convert security field</div>
      <div id="divUpdateFields" runat="server">5. Update fields</div>
      <div id="divConvertMediaLinks" runat="server">6. Convert media links</div>
      <div id="divConvertMasters" runat="server">7. Convert masters to branches</div>
      <div id="divMoveFieldTypes" runat="server">8. Move field type definitions</div>
      <div id="divMoveHtmlProfiles" runat="server">9. Move HTML editor profiles</div>
      <div id="divConvertProxies" runat="server">10. Convert IDs of virtual items</div>
      <div id="divInstallUP" runat="server">11. Install the update package</div>
      <div id="divCleanup" runat="server">12. Clean up databases</div>
    </div>
    <p>
      <input type="button" id="btnBack" runat="server" value="Back" onclick="location.href='SelectDatabases.aspx'" />
      <asp:Button ID="btnStart" runat="server" Text="Start" OnClick="btnStart_Click" />
    </p>
    <asp:Label ID="lblLinkToOutput" runat="server" />
    <asp:Panel ID="pnlResponse" runat="server" Height="400px" />
  </form>
</body>
</html>
