<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.DynamicSingleAdjustmentContent" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:GroupArea ID="SingleAdjustmentGroupArea" runat="server" Caption="Adjustment" />
