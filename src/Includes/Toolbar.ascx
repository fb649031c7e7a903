<%@ Control Language="C#" Inherits="Includes_Toolbar" %>
<div class="toolbar">
    <asp:Label ID="lblTitulo" runat="server" CssClass="titulo" />
    <asp:HyperLink ID="LinkReservar" runat="server" NavigateUrl="~/Default.aspx" Text="Reservar" />
    <asp:Button ID="BotonReservar" runat="server" Text="Reservar" OnClientClick="window.location.href = 'Default.aspx'; return false;" />
</div>
