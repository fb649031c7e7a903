<%@ Control Language="C#" Inherits="Includes_Controles_RalsaraNumerico" %>
<asp:TextBox ID="txtNumero" runat="server" Columns="3" Text="1" />
