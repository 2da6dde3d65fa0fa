<%@ Control Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:HTMLComments ID="HTMLAdjustmentComments" runat="server" Caption="Adjustment comments" ReadOnly="true" />
<w:HTMLComments ID="HTMLComments" runat="server" Caption="Submission comments" ReadOnly="true" />
<w:HTMLComments ID="HTMLApprovalRejectionComments" runat="server" Caption="Approval or rejection comments" />
