<%@ Control Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:EditBox ID="ebBillType" runat="server" Caption="Bill type" Binding="BillType.BillType" />
<w:EditBox ID="ebDescription" runat="server" Caption="Description" Binding="BillType.Description" />
<w:Grid ID="grBillTypes" runat="server" Component="SearchResults" Selection="Single">
  <w:GridColumn ID="gcBillType" DataField="BillType" Header="Bill type" />
  <w:GridColumn ID="gcDescription" DataField="Description" Header="Description" />
  <w:GridColumn ID="gcBillTypeKey" DataField="BillTypeKey" Hidden="true" />
</w:Grid>
<w:NavigationBar ID="navSearch" runat="server">
  <w:NavButton Text="Search" Event="PerformSearch" />
  <w:NavButton Text="Choose" Event="OnChooseClick" />
  <w:NavButton Text="Close" Event="OnCloseClick" />
</w:NavigationBar>
