using System;
using System.Data.Linq;
using System.Text;
using Ralsara.ExceptionManagement;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Reserva de una sala con su periodicidad y sus repeticiones.
    /// </summary>
    public class RESERVA
    {
        private EntitySet<RESERVA_REPETICION> _RESERVA_REPETICION = new EntitySet<RESERVA_REPETICION>();

        public int ID_RESERVA { get; set; }
        public int ID_SALA { get; set; }
        public DateTime FECHA_INI { get; set; }
        public DateTime FECHA_FIN { get; set; }
        public TimeSpan HORA_INI { get; set; }
        public TimeSpan HORA_FIN { get; set; }
        public char? TIPO_FRECUENCIA { get; set; }
        public int? INTERVALO { get; set; }
        public int? REPETICIONES { get; set; }
        public int? DIA_MES { get; set; }
        public int? ORDEN_MES { get; set; }
        public bool? DIAS_SEMANA_MO { get; set; }
        public bool? DIAS_SEMANA_TU { get; set; }
        public bool? DIAS_SEMANA_WE { get; set; }
        public bool? DIAS_SEMANA_TH { get; set; }
        public bool? DIAS_SEMANA_FR { get; set; }
        public bool? DIAS_SEMANA_SA { get; set; }
        public bool? DIAS_SEMANA_SU { get; set; }

        public EntitySet<RESERVA_REPETICION> RESERVA_REPETICION
        {
            get { return _RESERVA_REPETICION; }
            set { _RESERVA_REPETICION.Assign(value); }
        }

        /// <summary>
        /// Comprueba la reserva: la hora de inicio antes que la de fin y al menos una repetición.
        /// </summary>
        /// <param name="comprobarDisponibilidad">Comprobar también la disponibilidad de la sala</param>
        /// <param name="dataContext">Conexión para esa comprobación</param>
        public bool Validar(bool comprobarDisponibilidad, DataLinqDataContext dataContext)
        {
            if (HORA_INI >= HORA_FIN)
            {
                throw new BusinessException(Resources.Resource.Val_HoraInicioAnteriorHoraFin);
            }
            if (RESERVA_REPETICION.Count == 0)
            {
                throw new BusinessException(Resources.Resource.Val_SinRepeticiones);
            }
            return true;
        }

        /// <summary>
        /// Los fines de semana no se pueden reservar: devuelve las repeticiones que caen en sábado o
        /// domingo (vacío si ninguna) y marca quiereFinSemana cuando hay alguna.
        /// </summary>
        public StringBuilder ValidarFinesSemanaNoReservables(ref bool quiereFinSemana)
        {
            StringBuilder mensaje = new StringBuilder();
            foreach (RESERVA_REPETICION repeticion in RESERVA_REPETICION)
            {
                if (repeticion.FECHA.DayOfWeek == DayOfWeek.Saturday || repeticion.FECHA.DayOfWeek == DayOfWeek.Sunday)
                {
                    mensaje.Append(mensaje.Length > 0 ? ", " : String.Empty).Append(repeticion.FECHA.ToShortDateString());
                    quiereFinSemana = true;
                }
            }
            return mensaje;
        }
    }

    /// <summary>
    /// Una fecha en la que se repite la reserva.
    /// </summary>
    public class RESERVA_REPETICION
    {
        public int ID_RESERVA { get; set; }
        public int ID_REPETICION { get; set; }
        public int ID_SALA { get; set; }
        public DateTime FECHA { get; set; }
        public TimeSpan HORA_INI { get; set; }
        public TimeSpan HORA_FIN { get; set; }
        public char ESTADO { get; set; }
    }
}
