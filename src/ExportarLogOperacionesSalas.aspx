<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" CodeFile="ExportarLogOperacionesSalas.aspx.cs" Inherits="ExportarLogOperacionesSalas" %>
<%@ Register TagPrefix="uc" TagName="Toolbar" Src="~/Includes/Toolbar.ascx" %>
<%@ Register TagPrefix="uc" TagName="DatePickerJQ" Src="~/Includes/DatePickerJQ.ascx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" />
    <div class="campo"><span class="etiqueta">Fecha inicio</span><uc:DatePickerJQ ID="dpFechaInicio" runat="server" /></div>
    <div class="campo"><span class="etiqueta">Fecha fin</span><uc:DatePickerJQ ID="dpFechaFin" runat="server" /></div>
    <div class="campo">
        <asp:Button ID="btnExcel" runat="server" Text="Exportar a Excel" OnClick="Excel_Click" />
        <asp:Button ID="btnSalir" runat="server" Text="Salir" OnClick="Salir_Click" />
    </div>
</asp:Content>
