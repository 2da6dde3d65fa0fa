<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="gaRecord" runat="server" Caption="Details">
    <w:EditBox ID="ebNumber" runat="server" Caption="Bill" Binding="Bill.BillNumber" ReadOnly="true" />
    <w:EditBox ID="ebDate" runat="server" Caption="Bill date" Binding="Bill.BillDate" ReadOnly="true" />
    <w:EditBox ID="ebAmount" runat="server" Caption="Amount" Binding="Bill.Amount" ReadOnly="true" />
  </w:GroupArea>
  <w:NavigationBar ID="navViewer" runat="server">
    <w:NavButton Text="Close" Event="OnCloseClick" />
  </w:NavigationBar>
</form>
</body>
</html>
