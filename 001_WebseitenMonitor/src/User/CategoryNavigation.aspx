<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.CategoryNavigation" %>
<html>
<head><title>Kategorien</title></head>
<body>
<b><asp:Label ID="TitleLabel" runat="server" /></b><br>
<% RenderNavigationForest(); %>
</body>
</html>
