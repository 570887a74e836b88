<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.CreateNewCategory" %>
<html>
<head><title>Neue Kategorie</title></head>
<body>
<form action="CreateNewCategory.aspx" runat="server">
<h3>Neue Kategorie anlegen</h3>
<p><asp:Label ID="NewCategoryInfoTitleLabel" Text="Name der neuen Kategorie" runat="server" /><br>
<asp:Label ID="NewCategoryInfoBodyLabel" Text="Erlaubt sind Buchstaben, Ziffern, &acute;-&acute; und &acute;_&acute; (h&ouml;chstens 30 Zeichen)." runat="server" /></p>
<p>
	<asp:TextBox ID="NewCategoryNameTextBox" runat="server" />
	<asp:RequiredFieldValidator ID="CategoryNameRequiredFieldValidator" ControlToValidate="NewCategoryNameTextBox" Display="Dynamic" ErrorMessage="Es muss ein Kategoriename eingegeben werden!" runat="server" />
	<asp:CustomValidator ID="CategoryNameCustomValidator" ControlToValidate="NewCategoryNameTextBox" OnServerValidate="ValidateCategoryName" Display="Dynamic" runat="server" />
</p>
<p>
	<asp:Button ID="NewCategoryOkButton" Text="Anlegen" OnClick="NewCategoryOkButtonClicked" runat="server" />
	<asp:Button ID="NewCategoryCancelButton" Text="Abbrechen" OnClick="NewCategoryCancelButtonClicked" CausesValidation="false" runat="server" />
</p>
</form>
</body>
</html>
