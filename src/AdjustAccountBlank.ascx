<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.AdjustAccountBlank" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:GroupArea ID="gaBlank" runat="server" Caption="Comments" />
