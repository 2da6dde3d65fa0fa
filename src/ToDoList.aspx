<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.ToDoListPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body><form runat="server"></form></body>
</html>
