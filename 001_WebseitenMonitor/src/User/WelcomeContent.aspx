<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.WelcomeContent" %>
<html>
<head><title>Willkommen</title></head>
<body>
<h3>Willkommen beim WebseitenMonitor</h3>
<p>W&auml;hlen Sie links eine Kategorie, um ihre Beobachtungskan&auml;le zu sehen, oder &bdquo;/&ldquo;, um eine neue Kategorie anzulegen.</p>
</body>
</html>
