<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.DashboardPage" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head><title>Dashboard</title><link rel="stylesheet" href="Styles.css" /></head>
<body>
  <div class="w-header"><a href="Default.aspx">Start page</a></div>
  <h1>Dashboard</h1>
  <w:DashboardItem ID="Submitted" runat="server" Title="My submitted adjustments pending approval"
    ListApplet="Welririx.Billing.ApproveRejectPendingAdjustmentsListApplet" PreferenceApplet="Welririx.Billing.MyDorverenAdjustmentsSubmittedFilterApplet" />
  <w:DashboardItem ID="ToReview" runat="server" Title="Adjustments to review"
    ListApplet="Welririx.Billing.ApproveRejectPendingAdjustmentsToReviewListApplet" PreferenceApplet="Welririx.Billing.MyDorverenAdjustmentsToReviewFilterApplet" />
  <w:DashboardItem ID="Reviewed" runat="server" Title="My reviewed adjustments"
    ListApplet="Welririx.Billing.ApproveRejectPendingAdjustmentsReviewedListApplet" PreferenceApplet="Welririx.Billing.MyDorverenAdjustmentsReviewedFilterApplet" />
</body>
</html>
