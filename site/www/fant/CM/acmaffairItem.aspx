<%@ Page Language="C#" Inherits="renrato.fant.CM.acmaffairItem" AutoEventWireup="false" %>
