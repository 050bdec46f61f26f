<%@ Page Language="C#" Inherits="renrato.fant.CM.acmtellItem" AutoEventWireup="false" %>
