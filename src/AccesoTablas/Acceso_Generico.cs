using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// The connection of the table managers. Each command runs on the open transaction's
    /// connection while one is open, else on a connection opened for that command alone.
    /// </summary>
    public class Acceso_Generico
    {
        public string StringDeConexion { get; set; }

        internal SqlTransaction Transaccion { get; set; }

        public Acceso_Generico(string pStringDeConexion)
        {
            StringDeConexion = pStringDeConexion;
        }

        internal T Ejecutar<T>(string pSql, List<SqlParameter> pParametros, System.Data.CommandType pTipo, Func<SqlCommand, T> pAccion)
        {
            SqlConnection lConexion = Transaccion != null ? Transaccion.Connection : new SqlConnection(StringDeConexion);
            try
            {
                if (Transaccion == null)
                    lConexion.Open();
                using (SqlCommand lComando = new SqlCommand(pSql, lConexion, Transaccion))
                {
                    lComando.CommandType = pTipo;
                    lComando.Parameters.AddRange(pParametros.ToArray());
                    return pAccion(lComando);
                }
            }
            finally
            {
                if (Transaccion == null)
                    lConexion.Dispose();
            }
        }
    }
}
