<%@ Control Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:GroupArea ID="gaDashboard" runat="server" Caption="Dashboard item">
  <w:EditBox ID="eb_DashboardTitle" runat="server" Caption="Title" />
  <w:EditBox ID="eb_DashboardRefresh" runat="server" Caption="Refresh every (minutes)" />
</w:GroupArea>
<w:GroupArea ID="gaFilter" runat="server" Caption="Show only">
  <w:EditBox ID="ebAdjustmentType" runat="server" Caption="Adjustment type" />
  <w:EditBox ID="ebPriority" runat="server" Caption="Priority" />
  <w:EditBox ID="ebBillingCycle" runat="server" Caption="Billing cycle" />
</w:GroupArea>
