<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.Change.TestByLog" %>
<html>
<head><title>Test: Dokumentenbaum protokollieren</title></head>
<body>
<form runat="server">
<asp:Label ID="urlLabel" Text="Url:" runat="server" /> <asp:TextBox ID="urlTextBox" Columns="80" runat="server" /><br>
<asp:Label ID="depthLabel" Text="Tiefe:" runat="server" /> <asp:TextBox ID="depthTextBox" Columns="5" runat="server" /><br>
<asp:Button ID="logButton" Text="Protokollieren" OnClick="logTree" runat="server" />
<p><asp:Label ID="responseLabel" runat="server" /></p>
</form>
</body>
</html>
