<%@ Page Language="C#" Inherits="renrato.fant.CM.acmStatusList" AutoEventWireup="false" %>
<html>
<head><title><%: LangTags["acmStatusList"] %></title></head>
<body>
<form method="post">
<table>
<tr><th><%: LangTags["cmno"] %></th><th><%: LangTags["cmname"] %></th><th><%: LangTags["docount"] %></th><th><%: LangTags["endcount"] %></th></tr>
</table>
</form>
</body>
</html>
