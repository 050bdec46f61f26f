<%@ Page Language="C#" Inherits="renrato.fant.CM.acmCMdoeditBom" AutoEventWireup="false" %>
<html>
<head><title>BOM</title></head>
<body>
<form method="post">
<input type="hidden" name="editmode" value="<%: leditmode %>">
<input type="hidden" name="flowtype" value="<%: flowtype %>">
<p>Document no. <input name="danno" value="<%: danno %>"> By <input name="doby" value="<%: doby %>"></p>
<p>Line <input name="seqno" value="<%: seqno %>"> Key <input name="bomkey" value="<%: bomkey %>"></p>
<p>Part <input name="partno" value="<%: partno %>"> <input name="partdesc" value="<%: partdesc %>"></p>
<p>Currency <select name="curcode"><asp:Repeater id="C1List" runat="server"><ItemTemplate><option value="<%# Eval("curcode") %>"<%# (string)Eval("curcode") == basecurcode ? " selected" : "" %>><%# Eval("curname") %></option></ItemTemplate></asp:Repeater></select></p>
<select name="exrate" hidden><asp:Repeater id="C2List" runat="server"><ItemTemplate><option value="<%# Eval("curcode") %>"><%# Eval("exrate") %></option></ItemTemplate></asp:Repeater></select>
</form>
</body>
</html>
