/*
 * Writes a session-held list as an HTML table served with the Excel MIME type, so the browser
 * downloads it as an .xls file named after the session's Report value.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Web;

/// <summary>
/// Descarga como Excel la lista que la página del informe deja en Session["__dataToExportToExcel__"]:
/// una fila de cabecera y una fila por elemento, una columna por propiedad.
/// </summary>
public partial class Includes_ExcelTable : PageBase
{
    protected void Page_Load(object sender, EventArgs e)
    {
        IList datos = (IList)GetSessionObject("__dataToExportToExcel__");
        object informe = GetSessionObject("Report");

        // Columns come from the list's first generic argument, so the session object must be a
        // generic list such as List<T>. An empty list still yields the header row.
        PropertyInfo[] columnas = datos.GetType().GetGenericArguments()[0].GetProperties();
        StringBuilder tabla = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body><table border=\"1\"><tr>");
        foreach (PropertyInfo columna in columnas)
        {
            tabla.Append("<th>").Append(HttpUtility.HtmlEncode(columna.Name)).Append("</th>");
        }
        tabla.Append("</tr>");
        foreach (object fila in datos)
        {
            tabla.Append("<tr>");
            foreach (PropertyInfo columna in columnas)
            {
                // Convert.ToString turns null into an empty string, and every header and cell is
                // HTML-encoded.
                tabla.Append("<td>").Append(HttpUtility.HtmlEncode(Convert.ToString(columna.GetValue(fila, null)))).Append("</td>");
            }
            tabla.Append("</tr>");
        }
        tabla.Append("</table></body></html>");

        Response.Clear();
        Response.ContentType = "application/vnd.ms-excel";
        Response.ContentEncoding = Encoding.UTF8;
        Response.AddHeader("Content-Disposition", "attachment; filename=" + informe + ".xls");
        Response.Write(tabla.ToString());
        // Ends the response so that nothing from the page markup follows the table.
        Response.End();
    }
}
