<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.CategoryContent" %>
<%@ Import Namespace="WebseitenMonitor.DataAccess" %>
<html>
<head><title>Kategorie</title>
<% if (RefreshCategoryNavigation) { %><script type="text/javascript">parent.frames['navigation'].location.href = 'CategoryNavigation.aspx';</script><% } %>
</head>
<body>
<form runat="server">
<p>
	<asp:Button ID="CreateNewCategoryButton" Text="Neue Kategorie" OnClick="CreateNewCategoryButtonClicked" runat="server" />
	<asp:Button ID="ChangeCategoryNameButton" Text="Kategorie umbenennen" OnClick="ChangeCategoryNameButtonClicked" runat="server" />
	<asp:Button ID="DeleteCategoryButton" Text="Kategorie l&ouml;schen" OnClick="DeleteCategoryClicked" runat="server" />
	<asp:Button ID="CreateNewObservationButton" Text="Neuer Beobachtungskanal" OnClick="CreateNewObservationButtonClicked" runat="server" />
	<asp:Button ID="CheckCategoryButton" Text="Kategorie pr&uuml;fen" OnClick="CheckCategoryButtonClicked" runat="server" />
	<asp:Button ID="CheckCategoryRecursiveButton" Text="Kategorie rekursiv pr&uuml;fen" OnClick="CheckCategoryRecursiveButtonClicked" runat="server" />
</p>
<asp:DataGrid ID="CategoryObservationsDataGrid" AutoGenerateColumns="false" CellPadding="3" runat="server">
	<Columns>
		<asp:TemplateColumn HeaderText="Art"><ItemTemplate><img src="<%# GetObservationKindImageUrl(((ObservationsMediator.CategoryObservationItem)Container.DataItem).Kind) %>" border="0" /></ItemTemplate></asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Zustand"><ItemTemplate><img src="<%# GetObservationStateImageUrl(((ObservationsMediator.CategoryObservationItem)Container.DataItem).ChangeState) %>" border="0" /></ItemTemplate></asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Name"><ItemTemplate><a href="<%# GetShowInDetailUrl(((ObservationsMediator.CategoryObservationItem)Container.DataItem).Kind, ((ObservationsMediator.CategoryObservationItem)Container.DataItem).Id) %>"><%# ((ObservationsMediator.CategoryObservationItem)Container.DataItem).Name %></a></ItemTemplate></asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Url"><ItemTemplate><%# Server.HtmlEncode(((ObservationsMediator.CategoryObservationItem)Container.DataItem).Url.ToString()) %></ItemTemplate></asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Datum"><ItemTemplate><%# GetObservationDate(((ObservationsMediator.CategoryObservationItem)Container.DataItem).Date) %></ItemTemplate></asp:TemplateColumn>
	</Columns>
</asp:DataGrid>
</form>
</body>
</html>
