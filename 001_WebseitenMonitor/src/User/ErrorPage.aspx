<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.ErrorPage" %>
<html>
<head><title>Fehler</title></head>
<body>
<form id="Form1" runat="server">
<h3>Fehler</h3>
<p><asp:Label ID="ErrorMessageLabel" ForeColor="Red" Text="Es ist ein Fehler aufgetreten." runat="server" /></p>
</form>
</body>
</html>
