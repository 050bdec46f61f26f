<%@ Page Language="C#" Inherits="CM.fant.CM.acmEndCaseItem" AutoEventWireup="false" %>
