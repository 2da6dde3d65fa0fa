<%@ Control Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:EditBox ID="ebCode" runat="server" Caption="Code" Binding="LineItemSetup.Code" />
<w:EditBox ID="ebDescription" runat="server" Caption="Description" Binding="LineItemSetup.Description" />
<w:Grid ID="grLineItems" runat="server" Component="SearchResults" Selection="Single">
  <w:GridColumn ColumnName="LineItemSetup.Code" DataField="Code" Header="Code" />
  <w:GridColumn ColumnName="LineItemSetup.Description" DataField="Description" Header="Description" />
  <w:GridColumn ColumnName="LineItemSetup.Designation" DataField="Designation" Header="Designation" />
  <w:GridColumn ColumnName="LineItemSetup.LineItemSetupKey" DataField="LineItemSetupKey" Hidden="true" />
</w:Grid>
<w:NavigationBar ID="navSearch" runat="server">
  <w:NavButton Text="Search" Event="PerformSearch" />
  <w:NavButton Text="Choose" Event="OnChooseClick" />
  <w:NavButton Text="Close" Event="OnCloseClick" />
</w:NavigationBar>
