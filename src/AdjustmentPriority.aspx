<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.Billing.AdjustmentPriority" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:EditBox ID="ebPriority" runat="server" Caption="Priority (HIGH, NORMAL or LOW)" />
  <w:NavigationBar ID="navPriority" runat="server">
    <w:NavButton Text="Save" Event="OnClickSavePriority" />
  </w:NavigationBar>
</form>
</body>
</html>
