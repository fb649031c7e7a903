<%@ Control Language="C#" Inherits="Includes_Controles_RalsaraHora" %>
<asp:TextBox ID="txtHora" runat="server" Columns="5" MaxLength="5" placeholder="HH:mm" />
