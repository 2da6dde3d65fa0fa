<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.AdjustAccountAdjustmentTypePopup" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:SearchGridLayout ID="SearchGridLayout1" runat="server">
  <w:EditBox ID="ebCode" runat="server" Caption="Code" Binding="LineItemSetup.Code" />
  <w:EditBox ID="ebDescription" runat="server" Caption="Description" Binding="LineItemSetup.Description" />
  <w:DropDownBox ID="ddDesignation" runat="server" Caption="Designation">
    <w:DropDownItem ID="dropDownItem1" Text="All" Value="All" />
    <w:DropDownItem Text="None" Value="None" />
    <w:DropDownItem Text="Credit" Value="CR" />
    <w:DropDownItem Text="Debit" Value="DR" />
  </w:DropDownBox>
  <w:CheckBox ID="ckEffectiveOnly" runat="server" Caption="Effective only" Checked="true" />
  <w:Grid ID="grAdjTypes" runat="server" Component="SearchResults" Selection="Single">
    <w:GridColumn ID="gcCode" DataField="Code" Header="Code" />
    <w:GridColumn ID="gcDescription" DataField="Description" Header="Description" />
    <w:GridColumn ID="gcDesignation" DataField="Designation" Header="Designation" />
    <w:GridColumn ID="gcIsTaxable" DataField="IsTaxable" Header="Taxable" />
    <w:GridColumn ID="gcPayOrder" DataField="PayOrder" Header="Pay order" />
    <w:GridColumn ID="gcLineItemSetupKey" DataField="LineItemSetupKey" Hidden="true" />
  </w:Grid>
</w:SearchGridLayout>
<w:NavigationBar ID="navSearch" runat="server">
  <w:NavButton Text="Search" Event="PerformSearch" />
  <w:NavButton Text="Choose" Event="OnChooseClick" />
  <w:NavButton Text="Close" Event="OnCloseClick" />
</w:NavigationBar>
