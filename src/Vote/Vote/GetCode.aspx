<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Vote.GetCode" %>
