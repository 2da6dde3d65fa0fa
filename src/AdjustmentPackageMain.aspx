<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.AdjustmentPackageMain" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Adjustment Package</title><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="GroupArea1" runat="server" Caption="Package">
    <w:EditBox ID="ebAccountNumber" runat="server" Caption="Account" Binding="Adjustment.Account.Number" ReadOnly="true" />
    <w:EditBox ID="ebAdjustmentDateTime" runat="server" Caption="Date" Binding="Adjustment.AdjustmentDateTime" ReadOnly="true" />
    <w:EditBox ID="ebAdjustmentType" runat="server" Caption="Adjustment type" Binding="Adjustment.AdjustmentTypeSetup.Code" OnChange="OnAdjustmentTypeChange" PopupEvent="OnAdjustmentTypePopupSelect" IsRequired="true" />
    <w:EditBox ID="ebAdjustmentTypeDesc" runat="server" Caption="Type description" ReadOnly="true" />
    <w:EditBox ID="ebReason" runat="server" Caption="Reason" Binding="Adjustment.Reason.Code" OnChange="OnReasonChange" PopupEvent="OnClickReasonPopup" IsRequired="true" />
    <w:EditBox ID="ebReasonDesc" runat="server" Caption="Reason description" ReadOnly="true" />
    <w:EditBox ID="ebPriority" runat="server" Caption="Priority" Binding="Adjustment.Priority.Code" OnChange="OnPriorityChange" PopupEvent="OnClickPriorityPopup" />
    <w:EditBox ID="ebPriorityDesc" runat="server" Caption="Priority description" ReadOnly="true" />
    <w:EditBox ID="ebAdjustedBy" runat="server" Caption="Adjusted by" Binding="Adjustment.AdjustedBy.EmployeeID" OnChange="OnAdjustedByChange" IsRequired="true" />
    <w:EditBox ID="ebAdjustedByName" runat="server" Caption="Name" ReadOnly="true" />
    <w:EditBox ID="ebTotalAdjustmentAmount" runat="server" Caption="Total adjustment" Binding="Adjustment.Amount" OnChange="OnChangeAmount" />
    <w:EditBox ID="ebTotalApprovalAmount" runat="server" Caption="Total for approval" Binding="Adjustment.ApprovalAmount" ReadOnly="true" />
  </w:GroupArea>
  <w:GroupArea ID="gaCriteria" runat="server" Caption="Bills to adjust">
    <w:EditBox ID="ebBillType" runat="server" Caption="Bill type" Binding="Adjustment.BillType.BillType" PopupEvent="OnBillTypePopupSelect" />
    <w:DropDownBox ID="ddbDefaultAdjustmentTypeSpecifier" runat="server" Caption="Default adjustment type" OnChange="OnSelectDefaultAdjustmentTypeSpecifier">
      <w:DropDownItem Text="None" Value="None" />
      <w:DropDownItem Text="The line item's type" Value="LineItemAdjustmentType" />
      <w:DropDownItem Text="Specific" Value="Specific" />
    </w:DropDownBox>
    <w:EditBox ID="ebSpecificAdjustmentType" runat="server" Caption="Specific type" PopupEvent="OnSpecificAdjustmentTypePopupSelect" Hidden="true" />
    <w:EditBox ID="ebSpecificAdjustmentTypeDesc" runat="server" Caption="Specific type description" ReadOnly="true" Hidden="true" />
    <w:CheckBox ID="chkIncludePenalty" runat="server" Caption="Include penalties" />
    <w:CheckBox ID="chkIncludeInterimBills" runat="server" Caption="Include interim bills" />
    <w:Label ID="lblLastXBills" runat="server" />
    <w:EditBox ID="ebLastXBills" runat="server" Caption="Last bills" DefaultText="3" />
    <w:Label ID="lblLoadBills" runat="server" />
    <w:Button ID="btnLoadBills" runat="server" Text="Load bills" Event="OnClickLoadBills" />
  </w:GroupArea>
  <w:TabPane ID="tpAdjustmentDetails" runat="server" ContentContainer="uccAdjustmentDetails">
    <w:TabPage ID="tPageBills" Text="Bills" Event="OnClickBillsTab" />
    <w:TabPage ID="tPageComments" Text="Comments" Event="OnClickCommentsTab" />
  </w:TabPane>
  <w:UserControlContainer ID="uccAdjustmentDetails" runat="server" Src="~/AdjustmentPackageBills.ascx" />
  <w:NavigationBar ID="navPackage" runat="server">
    <w:NavButton Text="Save" Event="OnSavePackagedAdjustment" />
    <w:NavButton Text="Clear" Event="OnClearPackagedAdjustmentInfo" />
  </w:NavigationBar>
</form>
</body>
</html>
