<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.DashboardPanelPage" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Dashboard item settings</title><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:UserControlContainer ID="UserControlContainer1" runat="server" />
  <w:NavigationBar ID="navPanel" runat="server">
    <w:NavButton Text="Save" Event="Save" />
    <w:NavButton Text="Cancel" Event="Cancel" />
  </w:NavigationBar>
</form>
</body>
</html>
