<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.MainFrameset" %>
<html>
<head><title>WebseitenMonitor</title></head>
<frameset rows="60,*">
	<frame name="header" src="Header.aspx" scrolling="no">
	<frameset cols="250,*">
		<frame name="navigation" src="CategoryNavigation.aspx">
		<frame name="content" src="WelcomeContent.aspx">
	</frameset>
</frameset>
</html>
