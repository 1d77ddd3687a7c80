<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Logout" %>
