<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sitecore.V6DBConversion.Main" %>
<html>
<head><title>Database conversion: manual steps</title></head>
<body>
  <form id="form" runat="server">
    <h1>Manual conversion</h1>
    <p>Run the steps in this order:</p>
    <ol>
      <li><a href="ConvertStructure.aspx">Convert database structure</a></li>
      <li><a href="TransferArchives.aspx">Transfer archive databases</a></li>
      <li><a href="ConvertSecurityPage.aspx">Transfer security accounts and convert the security field</a></li>
      <li><a href="UpdateFields.aspx">Update fields</a></li>
      <li><a href="ConvertMediaLinks.aspx">Convert media links</a></li>
      <li><a href="ConvertMasters.aspx">Convert masters to branches</a></li>
      <li><a href="MoveFieldTypes.aspx">Move field type definitions</a></li>
      <li><a href="TransferHtmlEditorProfiles.aspx">Transfer HTML editor profiles</a></li>
      <li><a href="VirtualItemIDs.aspx">Convert IDs of virtual items</a></li>
      <li><a href="InstallUpdatePackage.aspx">Install the update package</a></li>
      <li><a href="Cleanup.aspx">Clean up databases</a></li>
    </ol>
    <p>Tools: <a href="CreateDump.aspx">Create dump</a>, <a href="FillFieldsInformation.aspx">Fill fields information</a></p>
    <asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
  </form>
</body>
</html>
