<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.ApproveRejectPendingAdjustmentsResubmit" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="gaOuter" runat="server" Caption="Resubmit">
    <w:GroupArea ID="gaAccountAdjustmentInformation" runat="server" Caption="Adjustment">
      <w:EditBox ID="ebAccount" runat="server" Caption="Account" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentTypeCode" runat="server" Caption="Adjustment type" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentTypeDescription" runat="server" Caption="Description" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentTypeDesignation" runat="server" Caption="Designation" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentReasonCode" runat="server" Caption="Reason" ReadOnly="true" />
      <w:EditBox ID="ebAdjustmentReasonDescription" runat="server" Caption="Reason description" ReadOnly="true" />
      <w:EditBox ID="ebAmount" runat="server" Caption="Amount" ReadOnly="true" />
      <w:EditBox ID="ebRejectedBy" runat="server" Caption="Rejected by" ReadOnly="true" />
      <w:EditBox ID="ebRejectedByName" runat="server" Caption="Name" ReadOnly="true" />
      <w:EditBox ID="ebRejectionDate" runat="server" Caption="Rejected" ReadOnly="true" />
    </w:GroupArea>
    <w:UserControlContainer ID="uccCommentsAll" runat="server" />
  </w:GroupArea>
  <w:NavigationBar ID="nbResubmission" runat="server">
    <w:NavButton ID="btnPrevious" Text="Previous" Event="OnInfoPreviousClick" />
    <w:NavButton ID="btnNext" Text="Next" Event="OnInfoNextClick" />
    <w:NavButton ID="btnResubmit" Text="Resubmit" Event="OnResubmitReviewedAdjustmentClick" />
    <w:NavButton ID="btnClear" Text="Clear" Event="DefaultClearRule" />
    <w:NavButton ID="btnClose" Text="Close" Event="OnCloseClick" />
  </w:NavigationBar>
</form>
</body>
</html>
