<%@ Page Language="C#" Inherits="renrato.fant.CM.acmCMdoeditItem" AutoEventWireup="false" %>
