<%@ Page Language="C#" Inherits="renrato.fant.CM.acmEndCaseEdit" AutoEventWireup="false" %>
<html>
<head><title><%: LangTags["acmEndCaseEdit"] %></title></head>
<body>
<form method="post">
<input type="hidden" name="editmode" value="<%: leditmode %>">
<p><%: LangTags["flowstep"] %> <span id="flowstep"><%: flowstep %></span></p>
<p><%: LangTags["endno"] %> <input name="endno" value="<%: endno %>"></p>
</form>
</body>
</html>
