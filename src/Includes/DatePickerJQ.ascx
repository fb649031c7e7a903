<%@ Control Language="C#" Inherits="Includes_DatePickerJQ" %>
<asp:TextBox ID="TextBoxResultado" runat="server" Columns="10" />
<script type="text/javascript">
    $(function () { $('#<%= TextBoxResultado.ClientID %>').datepicker({ dateFormat: '<%= FormatoCalendario %>' }); });
</script>
