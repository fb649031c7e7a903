<%@ Control Language="C#" Inherits="Includes_Controles_RalsaraTexto" %>
<asp:TextBox ID="txtTexto" runat="server" Columns="10" />
