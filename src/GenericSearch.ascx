<%@ Control Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:EditBox ID="ebFind" runat="server" Caption="Find" />
<w:Grid ID="grResults" runat="server" Component="SearchResults" Selection="Single" />
<w:NavigationBar ID="navSearch" runat="server">
  <w:NavButton Text="Search" Event="PerformSearch" />
  <w:NavButton Text="Choose" Event="OnChooseClick" />
  <w:NavButton Text="Close" Event="OnCloseClick" />
</w:NavigationBar>
