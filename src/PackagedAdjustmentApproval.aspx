<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.PackagedAdjustmentApproval1" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:UserControlContainer ID="uccGroupArea" runat="server" />
  <w:GroupArea ID="CommentsGroupArea" runat="server" Caption="Comments">
    <w:UserControlContainer ID="uccComments" runat="server" Src="~/AdjustAccountComments.ascx" />
  </w:GroupArea>
  <w:NavigationBar ID="NavigationBar1" runat="server">
    <w:NavButton Text="Submit" Event="OnAdjustmentApprovalSubmitClick" />
  </w:NavigationBar>
</form>
</body>
</html>
