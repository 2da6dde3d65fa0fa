<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.DynamicPackageContent" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:GroupArea ID="PackageGroupArea" runat="server" Caption="Package" />
