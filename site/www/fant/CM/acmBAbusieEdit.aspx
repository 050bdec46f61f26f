<%@ Page Language="C#" Inherits="renrato.fant.CM.acmBAbusieEdit" AutoEventWireup="false" %>
<html>
<head><title><%: LangTags["acmBAbusieEdit"] %></title></head>
<body>
<form method="post">
<p><%: LangTags["busino"] %> <input name="busino" value="<%: busino %>"></p>
</form>
</body>
</html>
