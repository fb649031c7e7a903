<%@ Page Language="C#" Src="Periodicidad.ascx.cs" Inherits="Periodicidad" %>
<%@ Register TagPrefix="uc" TagName="Toolbar" Src="~/Includes/Toolbar.ascx" %>
<%@ Register TagPrefix="uc" TagName="DatePickerJQ" Src="~/Includes/DatePickerJQ.ascx" %>
<%@ Register TagPrefix="uc" TagName="RalsaraHora" Src="~/Includes/Controles/RalsaraHora.ascx" %>
<%@ Register TagPrefix="uc" TagName="RalsaraNumerico" Src="~/Includes/Controles/RalsaraNumerico.ascx" %>
<%@ Register TagPrefix="uc" TagName="RalsaraTexto" Src="~/Includes/Controles/RalsaraTexto.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Periodicidad</title>
    <link rel="stylesheet" href="/node_modules/jquery-ui-dist/jquery-ui.min.css" />
    <script type="text/javascript" src="/node_modules/jquery/dist/jquery.min.js"></script>
    <script type="text/javascript" src="/node_modules/jquery-ui-dist/jquery-ui.min.js"></script>
    <script type="text/javascript">
        // Vuelve a enviar el formulario para que el servidor ejecute la función indicada (ExecuteEvent).
        function EjecutarFuncion(funcion) {
            document.getElementById('__EVENTTARGET_FNC').value = funcion;
            document.forms[0].submit();
        }
        function CalcularDatos() { EjecutarFuncion('calcularDatos'); }
        function GuardarSalir() { EjecutarFuncion('GuardarSalir'); }
        // Una caja numérica vaciada vuelve a valer 1.
        function ValorDefecto(control) {
            if (control.type === 'text' && control.value === '') { control.value = '1'; }
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <input type="hidden" id="__EVENTTARGET_FNC" name="__EVENTTARGET_FNC" value="" />
        <input type="hidden" id="__EVENTARGUMENT_FNC" name="__EVENTARGUMENT_FNC" value="" />
        <div class="contenido">
            <uc:Toolbar ID="ToolbarEdicion" runat="server" Titulo="Periodicidad" />
            <div class="campo"><span class="etiqueta">Hora inicio</span><uc:RalsaraHora ID="txtHoraInicio" runat="server" />
                Hora fin <uc:RalsaraHora ID="txtHoraFin" runat="server" /></div>
            <div class="campo"><span class="etiqueta">Frecuencia</span>
                <asp:DropDownList ID="cboFrecuencia" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboFrecuencia_SelectedIndexChanged">
                    <asp:ListItem Value="D" Text="Diaria" />
                    <asp:ListItem Value="S" Text="Semanal" />
                    <asp:ListItem Value="M" Text="Mensual" />
                </asp:DropDownList></div>
            <div id="divDiario" runat="server" class="campo">
                Cada <uc:RalsaraNumerico ID="txtIntervaloDias" runat="server" /> días
            </div>
            <div id="divSemanal" runat="server" class="campo" visible="false">
                Cada <uc:RalsaraNumerico ID="txtIntervaloSemanas" runat="server" /> semanas el:
                <asp:CheckBox ID="chkLunes" runat="server" Text="Lunes" />
                <asp:CheckBox ID="chkMartes" runat="server" Text="Martes" />
                <asp:CheckBox ID="chkMiercoles" runat="server" Text="Miércoles" />
                <asp:CheckBox ID="chkJueves" runat="server" Text="Jueves" />
                <asp:CheckBox ID="chkViernes" runat="server" Text="Viernes" />
                <asp:CheckBox ID="chkSabado" runat="server" Text="Sábado" />
                <asp:CheckBox ID="chkDomingo" runat="server" Text="Domingo" />
            </div>
            <div id="divMensual" runat="server" class="campo" visible="false">
                <div><asp:RadioButton ID="rdbMensualOpcion1" runat="server" GroupName="Mensual" Checked="true" Text="El día" />
                    <uc:RalsaraNumerico ID="txtDiaMes" runat="server" /> cada <uc:RalsaraNumerico ID="txtIntervaloMesesElDia" runat="server" /> meses</div>
                <div><asp:RadioButton ID="rdbMensualOpcion2" runat="server" GroupName="Mensual" Text="El" />
                    <asp:DropDownList ID="cboOrdenMes" runat="server">
                        <asp:ListItem Value="1" Text="primer" />
                        <asp:ListItem Value="2" Text="segundo" />
                        <asp:ListItem Value="3" Text="tercer" />
                        <asp:ListItem Value="4" Text="cuarto" />
                        <asp:ListItem Value="5" Text="último" />
                    </asp:DropDownList>
                    <asp:DropDownList ID="cboDiasSemana" runat="server">
                        <asp:ListItem Value="1" Text="lunes" />
                        <asp:ListItem Value="2" Text="martes" />
                        <asp:ListItem Value="3" Text="miércoles" />
                        <asp:ListItem Value="4" Text="jueves" />
                        <asp:ListItem Value="5" Text="viernes" />
                        <asp:ListItem Value="6" Text="sábado" />
                        <asp:ListItem Value="7" Text="domingo" />
                    </asp:DropDownList>
                    cada <uc:RalsaraNumerico ID="txtInteravaloMeses" runat="server" /> meses</div>
            </div>
            <div class="campo"><span class="etiqueta">Fecha inicio</span><uc:DatePickerJQ ID="dpFechaInicio" runat="server" /></div>
            <div class="campo"><span class="etiqueta">Repeticiones</span><uc:RalsaraNumerico ID="txtNumeroRepeticiones" runat="server" /></div>
            <div class="campo"><span class="etiqueta">Fecha fin</span><uc:RalsaraTexto ID="txtFechaFin" runat="server" /></div>
            <div class="campo">
                <asp:Button ID="btnGuardar" runat="server" Text="Guardar" OnClick="Guardar_Click" />
                <asp:Button ID="btnSalir" runat="server" Text="Salir" OnClick="Salir_Click" />
            </div>
        </div>
    </form>
</body>
</html>
