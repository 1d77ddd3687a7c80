<%@ Application Language="C#" Inherits="helpdesk.global" %>
