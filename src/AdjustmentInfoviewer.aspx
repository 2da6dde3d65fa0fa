<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="gaRecord" runat="server" Caption="Details">
    <w:EditBox ID="ebAccount" runat="server" Caption="Account" Binding="Adjustment.Account.Number" ReadOnly="true" />
    <w:EditBox ID="ebType" runat="server" Caption="Adjustment type" Binding="Adjustment.AdjustmentTypeSetup.Code" ReadOnly="true" />
    <w:EditBox ID="ebTypeDescription" runat="server" Caption="Description" Binding="Adjustment.AdjustmentTypeSetup.Description" ReadOnly="true" />
    <w:EditBox ID="ebAmount" runat="server" Caption="Amount" Binding="Adjustment.Amount" ReadOnly="true" />
    <w:EditBox ID="ebStatus" runat="server" Caption="Status" Binding="Adjustment.Status" ReadOnly="true" />
    <w:EditBox ID="ebDate" runat="server" Caption="Date" Binding="Adjustment.AdjustmentDateTime" ReadOnly="true" />
    <w:EditBox ID="ebReason" runat="server" Caption="Reason" Binding="Adjustment.Reason.Description" ReadOnly="true" />
    <w:EditBox ID="ebPriority" runat="server" Caption="Priority" Binding="Adjustment.Priority.Code" ReadOnly="true" />
    <w:EditBox ID="ebAdjustedBy" runat="server" Caption="Adjusted by" Binding="Adjustment.AdjustedBy.Name" ReadOnly="true" />
  </w:GroupArea>
  <w:NavigationBar ID="navViewer" runat="server">
    <w:NavButton Text="Close" Event="OnCloseClick" />
  </w:NavigationBar>
</form>
</body>
</html>
