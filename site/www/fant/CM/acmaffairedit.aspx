<%@ Page Language="C#" Inherits="renrato.fant.CM.acmaffairedit" AutoEventWireup="false" %>
<html>
<head><title><%: LangTags["acmaffairedit"] %></title></head>
<body>
<form method="post">
<input type="hidden" name="editmode" value="<%: leditmode %>">
<p><%: LangTags["flowstep"] %> <span id="flowstep"><%: flowstep %></span></p>
<p><%: LangTags["danno"] %> <input name="danno" value="<%: danno %>"></p>
</form>
</body>
</html>
