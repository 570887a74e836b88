<%@ Application Inherits="WebseitenMonitor.Global" %>
