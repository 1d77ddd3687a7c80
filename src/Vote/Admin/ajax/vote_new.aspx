<%@ Page Language="C#" AutoEventWireup="true" Inherits="Vote.Admin.ajax.vote_new" %>
