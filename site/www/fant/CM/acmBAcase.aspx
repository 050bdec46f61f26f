<%@ Page Language="C#" Inherits="renrato.fant.CM.acmBAcase" AutoEventWireup="false" %>
<html>
<head><title><%: LangTags["acmBAcase"] %></title></head>
<body>
<form method="post">
<p><%: LangTags["cmno"] %> <input name="cmno" value="<%: cmno %>"></p>
</form>
</body>
</html>
