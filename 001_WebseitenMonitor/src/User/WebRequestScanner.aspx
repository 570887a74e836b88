<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.WebRequestScanner" %>
<html>
<head><title>Test: Anfragekopfzeilen</title></head>
<body>
<asp:Label ID="resultLabel" runat="server" />
</body>
</html>
