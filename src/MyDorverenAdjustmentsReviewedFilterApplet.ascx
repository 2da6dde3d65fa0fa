<%@ Control Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:GroupArea ID="gaDashboard" runat="server" Caption="Dashboard item">
  <w:EditBox ID="eb_DashboardTitle" runat="server" Caption="Title" />
  <w:EditBox ID="eb_DashboardRefresh" runat="server" Caption="Refresh every (minutes)" />
</w:GroupArea>
<w:GroupArea ID="gaFilter" runat="server" Caption="Show only approval amounts">
  <w:EditBox ID="ebApprovalAmtFrom" runat="server" Caption="From" />
  <w:EditBox ID="ebApprovalAmtTo" runat="server" Caption="To" />
</w:GroupArea>
