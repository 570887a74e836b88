<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.UserDefinedObservationSelectTarget" %>
