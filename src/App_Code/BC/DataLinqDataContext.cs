/*
 * Reads whole SQLite tables into lists of entity objects and hands them out as in-memory
 * queryables. Each table property calls Leer, which opens a fresh connection from the stored
 * string and selects every row of the table named like the entity class. It then copies each
 * column into the property of the same name through Convertir. Nothing is cached, so every
 * property access runs a new query and sees the rows as they are at that moment, and LINQ
 * operators on the result run in memory, not in SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Acceso a la base de datos SQLite de la cadena de conexión: cada tabla se da como filas
    /// consultables de su entidad, cada columna copiada en la propiedad del mismo nombre.
    /// </summary>
    public class DataLinqDataContext
    {
        private readonly string conexion;

        public DataLinqDataContext(string connection)
        {
            conexion = connection;
        }

        public IQueryable<LOG_OPERACIONES_SALAS> LOG_OPERACIONES_SALAS { get { return Leer<LOG_OPERACIONES_SALAS>(); } }
        public IQueryable<SALA> SALA { get { return Leer<SALA>(); } }
        public IQueryable<EDIFICIO> EDIFICIO { get { return Leer<EDIFICIO>(); } }
        public IQueryable<TIME_ZONE> TIME_ZONE { get { return Leer<TIME_ZONE>(); } }

        private IQueryable<T> Leer<T>() where T : new()
        {
            List<T> filas = new List<T>();
            using (SqliteConnection con = new SqliteConnection(conexion))
            {
                con.Open();
                using (SqliteCommand cmd = new SqliteCommand("SELECT * FROM " + typeof(T).Name, con))
                using (SqliteDataReader lector = cmd.ExecuteReader())
                {
                    while (lector.Read())
                    {
                        T fila = new T();
                        for (int i = 0; i < lector.FieldCount; i++)
                        {
                            PropertyInfo propiedad = typeof(T).GetProperty(lector.GetName(i));
                            // Columns with no property of exactly that name are skipped. A NULL
                            // cell leaves the property at its default: null for nullable types,
                            // zero or DateTime.MinValue otherwise.
                            if (propiedad != null && !lector.IsDBNull(i))
                            {
                                propiedad.SetValue(fila, Convertir(lector.GetValue(i), propiedad.PropertyType), null);
                            }
                        }
                        filas.Add(fila);
                    }
                }
            }
            return filas.AsQueryable();
        }

        private static object Convertir(object valor, Type tipo)
        {
            Type destino = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (destino == typeof(TimeSpan))
            {
                // TimeSpan columns may come back as a DateTime or as text; a text cell holding
                // 09:00:00 parses to nine hours.
                return valor is DateTime ? ((DateTime)valor).TimeOfDay : TimeSpan.Parse(valor.ToString());
            }
            return Convert.ChangeType(valor, destino);
        }
    }
}
