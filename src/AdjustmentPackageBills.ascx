<%@ Control Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:Grid ID="grdBills" runat="server" KeyColumn="gcLineItemKey" Editable="true" OnRowChange="OnBillsGridRowChange" OnChangeComplete="OnGridBulkChangeComplete">
  <w:GridColumn ID="gcBillKey" Hidden="true" />
  <w:GridColumn ID="gcLineItemKey" Hidden="true" />
  <w:GridColumn ID="gcBillNumber" Header="Bill" />
  <w:GridColumn ID="gcBillType" Header="Bill type" />
  <w:GridColumn ID="gcLineItem" Header="Line item" />
  <w:GridColumn ID="gcLineItemDescription" Header="Description" />
  <w:GridColumn ID="gcTransactionDesignator" Header="Part" />
  <w:GridColumn ID="gcLineItemAmount" Header="Charged" />
  <w:GridColumn ID="gcMaxAdjAmount" Header="Can be credited" />
  <w:GridColumn ID="gcAdjustmentType" Header="Adjustment type" Editable="true" LookupEvent="OnClickAdjustmentTypeCell" />
  <w:GridColumn ID="gcAdjustmentTypeKey" Hidden="true" />
  <w:GridColumn ID="gcAdjustmentAmount" Header="Adjustment" Editable="true" />
</w:Grid>
<w:NavigationBar ID="navBills" runat="server">
  <w:NavButton Text="Update totals" Event="OnGridBulkChangeComplete" />
</w:NavigationBar>
