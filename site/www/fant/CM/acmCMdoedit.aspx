<%@ Page Language="C#" Inherits="renrato.fant.CM.acmCMdoedit" AutoEventWireup="false" %>
<html>
<head><title><%: LangTags["acmCMdoedit"] %></title></head>
<body>
<form method="post">
<input type="hidden" name="editmode" value="<%: leditmode %>">
<p><%: LangTags["flowstep"] %> <span id="flowstep"><%: flowstep %></span></p>
<input type="hidden" name="flowtype" value="<%: flowtype %>">
<p><%: LangTags["danno"] %> <input name="danno" value="<%: danno %>"></p>
<p><%: LangTags["curcode"] %> <select name="curcode"><asp:Repeater id="C1List" runat="server"><ItemTemplate><option value="<%# Eval("curcode") %>"<%# (string)Eval("curcode") == basecurcode ? " selected" : "" %>><%# Eval("curname") %></option></ItemTemplate></asp:Repeater></select></p>
<select name="exrate" hidden><asp:Repeater id="C2List" runat="server"><ItemTemplate><option value="<%# Eval("curcode") %>"><%# Eval("exrate") %></option></ItemTemplate></asp:Repeater></select>
</form>
</body>
</html>
