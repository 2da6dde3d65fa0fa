<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="gaRecord" runat="server" Caption="Details">
    <w:EditBox ID="ebNumber" runat="server" Caption="Account" Binding="Account.Number" ReadOnly="true" />
    <w:EditBox ID="ebName" runat="server" Caption="Name" Binding="Account.Name" ReadOnly="true" />
    <w:EditBox ID="ebBillingCycle" runat="server" Caption="Billing cycle" Binding="Account.BillingCycle" ReadOnly="true" />
  </w:GroupArea>
  <w:NavigationBar ID="navViewer" runat="server">
    <w:NavButton Text="Close" Event="OnCloseClick" />
  </w:NavigationBar>
</form>
</body>
</html>
