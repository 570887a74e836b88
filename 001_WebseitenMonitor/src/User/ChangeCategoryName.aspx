<%@ Page Language="C#" AutoEventWireup="false" Inherits="WebseitenMonitor.User.ChangeCategoryName" %>
<html>
<head><title>Kategorie umbenennen</title></head>
<body>
<form action="ChangeCategoryName.aspx" runat="server">
<h3>Kategorie umbenennen</h3>
<p><asp:Label ID="NewCategoryNameInfoTitleLabel" Text="Neuer Name der Kategorie" runat="server" /><br>
<asp:Label ID="NewCategoryNameInfoBodyLabel" Text="Erlaubt sind Buchstaben, Ziffern, &acute;-&acute; und &acute;_&acute; (h&ouml;chstens 30 Zeichen)." runat="server" /></p>
<table>
	<tr><td>Bisheriger Name:</td><td><asp:TextBox ID="CurrentCategoryNameTextBox" ReadOnly="true" runat="server" /></td></tr>
	<tr>
		<td>Neuer Name:</td>
		<td>
			<asp:TextBox ID="NewCategoryNameTextBox" runat="server" />
			<asp:RequiredFieldValidator ID="CategoryNameRequiredFieldValidator" ControlToValidate="NewCategoryNameTextBox" Display="Dynamic" ErrorMessage="Es muss ein Kategoriename eingegeben werden!" runat="server" />
			<asp:CustomValidator ID="CategoryNameCustomValidator" ControlToValidate="NewCategoryNameTextBox" OnServerValidate="ValidateCategoryName" Display="Dynamic" runat="server" />
		</td>
	</tr>
</table>
<p>
	<asp:Button ID="NewCategoryNameOkButton" Text="Umbenennen" OnClick="NewCategoryNameOkButtonClicked" runat="server" />
	<asp:Button ID="NewCategoryNameCancelButton" Text="Abbrechen" OnClick="NewCategoryNameCancelButtonClicked" CausesValidation="false" runat="server" />
</p>
</form>
</body>
</html>
