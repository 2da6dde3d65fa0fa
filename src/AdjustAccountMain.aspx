<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.AdjustAccountMain" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<!DOCTYPE html>
<html>
<head runat="server"><link rel="stylesheet" href="Styles.css" /></head>
<body>
<form runat="server">
  <w:GroupArea ID="GroupArea1" runat="server" Caption="Adjustment">
    <w:EditBox ID="ebAccountNumber" runat="server" Caption="Account" Binding="Adjustment.Account.Number" ReadOnly="true" />
    <w:EditBox ID="ebAdjustmentDateTime" runat="server" Caption="Date" Binding="Adjustment.AdjustmentDateTime" ReadOnly="true" />
    <w:EditBox ID="ebBillType" runat="server" Caption="Bill type" Binding="Adjustment.BillType.BillType" OnChange="OnBillTypeChange" PopupEvent="OnBillTypePopupSelect" IsRequired="true" />
    <w:EditBox ID="ebBillTypeDescription" runat="server" Caption="Bill type description" Binding="Adjustment.BillType.Description" ReadOnly="true" />
    <w:EditBox ID="ebAdjustmentType" runat="server" Caption="Adjustment type" Binding="Adjustment.AdjustmentTypeSetup.Code" OnChange="OnAdjustmentTypeChange" PopupEvent="OnAdjustmentTypePopupSelect" IsRequired="true" />
    <w:EditBox ID="ebAdjustmentDesc" runat="server" Caption="Type description" ReadOnly="true" />
    <w:EditBox ID="ebTransaction" runat="server" Caption="Amount" Binding="Adjustment.Amount" OnChange="OnChangeAmount" IsRequired="true" />
    <w:EditBox ID="ebReason" runat="server" Caption="Reason" Binding="Adjustment.Reason.Code" OnChange="OnReasonChange" PopupEvent="OnClickReasonPopup" IsRequired="true" />
    <w:EditBox ID="ebReasonDesc" runat="server" Caption="Reason description" ReadOnly="true" />
    <w:EditBox ID="ebPriority" runat="server" Caption="Priority" Binding="Adjustment.Priority.Code" OnChange="OnPriorityChange" PopupEvent="OnClickPriorityPopup" />
    <w:EditBox ID="ebPriorityDesc" runat="server" Caption="Priority description" ReadOnly="true" />
    <w:EditBox ID="ebAdjustedBy" runat="server" Caption="Adjusted by" Binding="Adjustment.AdjustedBy.EmployeeID" OnChange="OnAdjustedByChange" IsRequired="true" />
    <w:EditBox ID="ebAdjustedByName" runat="server" Caption="Name" ReadOnly="true" />
  </w:GroupArea>
  <w:GroupArea ID="GroupArea2" runat="server" Caption="Comments">
    <w:TextTemplate ID="ttCommentsLink" runat="server" Text="Comments saved with the adjustment:" />
    <w:UserControlContainer ID="uccComments" runat="server" Src="~/AdjustAccountComments.ascx" />
  </w:GroupArea>
  <w:NavigationBar ID="navBar" runat="server">
    <w:NavButton Text="Adjust" Event="OnAdjustAccountClick" />
    <w:NavButton Text="Clear" Event="OnClearAdjustAccountClick" />
  </w:NavigationBar>
</form>
</body>
</html>
