<%@ Page Language="C#" Inherits="renrato.fant.CM.acmCMdoeditONE" AutoEventWireup="false" %>
<html>
<head><title><%: LangTags["acmCMdoeditONE"] %></title></head>
<body>
<form method="post">
<input type="hidden" name="editmode" value="<%: leditmode %>">
<p><%: LangTags["danno"] %> <input name="danno" value="<%: danno %>"></p>
<p><%: LangTags["cmno"] %> <input name="cmno" value="<%: cmno %>"></p>
<p><%: LangTags["mendcontent"] %> <input name="mendcontent" value="<%: mendcontent %>"></p>
<p><%: LangTags["deptno"] %> <input name="deptno" value="<%: deptno %>"></p>
</form>
</body>
</html>
