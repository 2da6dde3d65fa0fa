<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.ApproveRejectPendingAdjustmentsApproval" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Approve or Reject Adjustment</title><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="gaOuter" runat="server" Caption="Approve or reject">
    <w:GroupArea ID="gaAccountAdjustmentInformation" runat="server" Caption="Adjustment">
      <w:EditBox ID="ebAccount" runat="server" Caption="Account" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentTypeCode" runat="server" Caption="Adjustment type" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentTypeDescription" runat="server" Caption="Description" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentTypeDesignation" runat="server" Caption="Designation" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentReasonCode" runat="server" Caption="Reason" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentReasonDescription" runat="server" Caption="Reason description" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentPriorityCode" runat="server" Caption="Priority" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentPriorityDescription" runat="server" Caption="Priority description" ReadOnly="true" />
      <w:EditBox ID="ebAmount" runat="server" Caption="Amount" ReadOnly="true" />
      <w:EditBox ID="ebSubmittedBy" runat="server" Caption="Submitted by" ReadOnly="true" />
      <w:EditBox ID="ebSubmittedByName" runat="server" Caption="Name" ReadOnly="true" />
      <w:EditBox ID="ebSubmissionDate" runat="server" Caption="Submitted" ReadOnly="true" />
    </w:GroupArea>
    <w:UserControlContainer ID="uccCommentsAll" runat="server" Src="~/ApproveRejectComments.ascx" />
  </w:GroupArea>
  <w:NavigationBar ID="nbApproval" runat="server">
    <w:NavButton ID="btnPrevious" Text="Previous" Event="OnInfoPreviousClick" />
    <w:NavButton ID="btnNext" Text="Next" Event="OnInfoNextClick" />
    <w:NavButton ID="btnApprove" Text="Approve" Event="OnClickApproveToReviewPendingAdjustment" />
    <w:NavButton ID="btnReject" Text="Reject" Event="OnClickRejectToReviewPendingAdjustment" />
    <w:NavButton ID="btnClear" Text="Clear" Event="DefaultClearRule" />
    <w:NavButton ID="btnClose" Text="Close" Event="OnCloseClick" />
  </w:NavigationBar>
</form>
</body>
</html>
