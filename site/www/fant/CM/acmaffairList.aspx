<%@ Page Language="C#" Inherits="renrato.fant.CM.acmaffairList" AutoEventWireup="false" %>
<html>
<head><title><%: LangTags["acmaffairList"] %></title></head>
<body>
<form method="post">
<table>
<tr><th><%: LangTags["danno"] %></th><th><%: LangTags["dodt"] %></th><th><%: LangTags["doby"] %></th><th><%: LangTags["remark"] %></th></tr>
</table>
</form>
</body>
</html>
