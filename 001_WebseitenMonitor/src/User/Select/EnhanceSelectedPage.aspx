<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.Select.EnhanceSelectedPage" %>
