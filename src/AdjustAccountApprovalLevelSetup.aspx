<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.AdjustAccountApprovalLevelSetup" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="GroupArea1" runat="server" Caption="Approval levels">
    <w:Grid ID="gridApprovalLevel" runat="server" Component="ApprovalLevelSetupCollection" KeyColumn="gcApprovalLevelSetupKey"
        Editable="true" AllowAdd="true" AllowDelete="true">
      <w:GridColumn ID="gcApprovalLevelSetupKey" DataField="ApprovalLevelSetupKey" Header="Key" Hidden="true" />
      <w:GridColumn ID="gcName" DataField="Name" Header="Name" Editable="true" />
      <w:GridColumn ID="gcDescription" DataField="Description" Header="Description" Editable="true" />
      <w:GridColumn ID="gcOrder" DataField="Order" Header="Order" Editable="true" />
    </w:Grid>
  </w:GroupArea>
  <w:NavigationBar ID="navBar" runat="server">
    <w:NavButton Text="Add" Event="OnAddApprovalLevelClick" />
    <w:NavButton Text="Change" Event="OnChangeApprovalLevelClick" />
    <w:NavButton Text="Delete" Event="OnDeleteApprovalLevelClick" />
  </w:NavigationBar>
</form>
</body>
</html>
