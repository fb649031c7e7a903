/*
 * Declares plain property bags for the rows of four SQLite tables, for the signed-in user and for
 * a country from the search service. DataLinqDataContext finds each table by the class name and
 * fills properties by column name, so renaming a class or a property changes which table or column
 * it reads.
 */
using System;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Aprobación o denegación de la reserva de una sala (tabla LOG_OPERACIONES_SALAS).
    /// </summary>
    public class LOG_OPERACIONES_SALAS
    {
        public int ID_LOG { get; set; }
        public int ID_SALA { get; set; }
        public string USUARIO_OPERACION { get; set; }
        public DateTime FECHA_OPERACION { get; set; }
        /// <summary>
        /// Nullable, so a NULL column stays null instead of reading as false.
        /// </summary>
        public bool? OPERACION { get; set; }
        public DateTime FECHA { get; set; }
        /// <summary>
        /// Filled through the TimeSpan case of DataLinqDataContext.Convertir, either from a time
        /// text or from the time part of a DateTime.
        /// </summary>
        public TimeSpan HORA_INI { get; set; }
        public TimeSpan HORA_FIN { get; set; }
        public string DESCRIPCION { get; set; }
        public string OBSERVACIONES { get; set; }
        public string CONVOCADOS { get; set; }
        public string RECURSOS { get; set; }
        public string NOMBRE_SOLICITANTE { get; set; }
        public string EMAIL_SOLICITANTE { get; set; }
        public string NOMBRE_PETICIONARIO { get; set; }
        public string EMAIL_PETICIONARIO { get; set; }
        public DateTime? FECHA_CREACION { get; set; }
        public DateTime? FECHA_MODIFICACION { get; set; }
        public string USUARIO_CREADOR { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        /// <summary>
        /// Null when the column is NULL; the export tests expect an empty repetitions cell and No
        /// in the cyclic column for such a row.
        /// </summary>
        public int? REPETICIONES { get; set; }
    }

    public class SALA
    {
        public int ID_SALA { get; set; }
        /// <summary>
        /// Same column name as EDIFICIO.ID_EDIFICIO, just as EDIFICIO.ID_TIME_ZONE matches
        /// TIME_ZONE.ID_TIME_ZONE; the export test expects a log row to show its room's building
        /// and time zone.
        /// </summary>
        public int ID_EDIFICIO { get; set; }
        public string DESC_SALA { get; set; }
        public string UBICACION { get; set; }
        public string TIPO_SALA { get; set; }
        public string EMAIL_RESPONSABLE { get; set; }
        public bool? VIDEOCONFERENCIA { get; set; }
        public bool? AUDIOVISUAL { get; set; }
        public int? CAPACIDAD { get; set; }
        public string OBSERVACIONES { get; set; }
    }

    public class EDIFICIO
    {
        public int ID_EDIFICIO { get; set; }
        public int ID_PAIS { get; set; }
        public int ID_TIME_ZONE { get; set; }
        public string DESC_EDIFICIO { get; set; }
        public string DIRECCION { get; set; }
    }

    public class TIME_ZONE
    {
        public int ID_TIME_ZONE { get; set; }
        public string DESC_TIME_ZONE { get; set; }
    }

    /// <summary>
    /// Usuario conectado, guardado en Session["USUARIO_SESION"].
    /// </summary>
    public class USUARIO
    {
        public int ID_USUARIO { get; set; }
        public string NOMBRE { get; set; }
        public string APELLIDO1 { get; set; }
        public string APELLIDO2 { get; set; }
        public string EMAIL { get; set; }
    }

    namespace WSRalvavexBuscador
    {
        /// <summary>
        /// País devuelto por el servicio del buscador (Session["PAISES_SESION"]).
        /// </summary>
        public class WsPais
        {
            public int ID_PAIS { get; set; }
            public string DESC_PAIS { get; set; }
        }
    }
}
