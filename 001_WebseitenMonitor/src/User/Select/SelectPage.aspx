<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.Select.SelectPage" %>
<html>
<head><title>Test: Selektionsmodus</title></head>
<body>
<form runat="server">
<asp:Label ID="urlLabel" Text="Url:" runat="server" /> <asp:TextBox ID="urlTextBox" Columns="80" runat="server" /><br>
<asp:Button ID="showButton" Text="Im Selektionsmodus anzeigen" OnClick="showSelectionMode" runat="server" />
</form>
</body>
</html>
