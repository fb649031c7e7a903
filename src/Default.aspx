<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" CodeFile="Default.aspx.cs" Inherits="_Default" Title="GRSalas" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <script type="text/javascript">
        function AbrirPeriodicidad() {
            $.modal('<iframe src="Periodicidad.aspx" width="660" height="560" style="border: 0"></iframe>');
        }
        // Periodicidad.aspx la llama al guardar, antes de cerrar la ventana modal.
        function ActualizarDatos() {
            window.location.href = 'Default.aspx';
        }
    </script>
    <p>Usuario: <asp:Label ID="lblUsuario" runat="server" /></p>
    <ul>
        <li><a href="ExportarLogOperacionesSalas.aspx">Exportar log de aprobaciones y denegaciones de salas</a></li>
        <li><a href="javascript:AbrirPeriodicidad();" id="lnkPeriodicidad">Periodicidad de la reserva</a></li>
    </ul>
    <h3>Repeticiones de la reserva</h3>
    <asp:Repeater ID="rptRepeticiones" runat="server">
        <HeaderTemplate><table class="lista" id="tblRepeticiones"><tr><th>Fecha</th><th>Hora inicio</th><th>Hora fin</th></tr></HeaderTemplate>
        <ItemTemplate><tr><td><%# ((DateTime)Eval("FECHA")).ToShortDateString() %></td><td><%# ((TimeSpan)Eval("HORA_INI")).ToString(@"hh\:mm") %></td><td><%# ((TimeSpan)Eval("HORA_FIN")).ToString(@"hh\:mm") %></td></tr></ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
