<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.Billing.AdjustAccountComments" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Platform" %>
<w:HTMLComments ID="Htmlcomments1" runat="server" Caption="Comments" Binding="Adjustment.Comments.Text" />
<w:HTMLComments ID="HTMLComments" runat="server" Caption="Submission comments" Binding="AdjustmentApproval.SubmissionComments.Text" />
