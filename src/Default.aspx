<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.StartPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Adjustments</title><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <h1>Adjustments</h1>
  <asp:Literal ID="litMessage" runat="server" />
  <p>Act as
    <asp:DropDownList ID="ddActAs" runat="server" />
    <button type="submit" name="actAs" value="1">Switch</button>
  </p>
  <h2>Accounts</h2>
  <asp:Literal ID="litAccounts" runat="server" />
  <h2>To-do lists</h2>
  <ul>
    <li><a href="Default.aspx?todo=Welririx.Billing.ApproveRejectPendingAdjustmentsListApplet">My submitted adjustments pending approval</a></li>
    <li><a href="Default.aspx?todo=Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet">Adjustments to review</a></li>
    <li><a href="Default.aspx?todo=Welririx.Billing.ApproveRejectPendingAdjustmentsReviewedListApplet">My reviewed adjustments</a></li>
  </ul>
  <p><a href="Dashboard.aspx">Dashboard</a>: the three lists, each with its filter settings.</p>
  <h2>Setup</h2>
  <ul>
    <li><a href="Default.aspx?open=Welririx.Billing.AdjustAccountApprovalLevelSetupApplet">Approval levels setup</a></li>
    <li><a href="Default.aspx?open=Welririx.Billing.AdjustAccountAdjustmentTypePopupApplet&amp;arg=">Adjustment type search</a></li>
  </ul>
</form>
</body>
</html>
