<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="gaRecord" runat="server" Caption="Details">
    <w:EditBox ID="ebCode" runat="server" Caption="Line item" Binding="LineItem.LineItemSetup.Code" ReadOnly="true" />
    <w:EditBox ID="ebDescription" runat="server" Caption="Description" Binding="LineItem.LineItemSetup.Description" ReadOnly="true" />
    <w:EditBox ID="ebAmount" runat="server" Caption="Amount" Binding="LineItem.Amount" ReadOnly="true" />
  </w:GroupArea>
  <w:NavigationBar ID="navViewer" runat="server">
    <w:NavButton Text="Close" Event="OnCloseClick" />
  </w:NavigationBar>
</form>
</body>
</html>
