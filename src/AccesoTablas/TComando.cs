using System;
using System.Data;
using System.Data.SqlClient;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// What every command shares: its connection and the server's message of its last failure.
    /// </summary>
    public abstract class TComando
    {
        public Acceso_Generico Conexion { get; private set; }
        public string MSG_Error { get; set; }

        protected TComando(Acceso_Generico pConexion)
        {
            Conexion = pConexion;
            MSG_Error = "";
        }

        /// <summary>
        /// Runs the command; false, with the message in MSG_Error, when it fails.
        /// </summary>
        protected bool Correr(string pSql, TParametros pParametros, CommandType pTipo, Action<SqlCommand> pAccion)
        {
            try
            {
                Conexion.Ejecutar(pSql, pParametros.Lista, pTipo, lComando => { pAccion(lComando); return true; });
                MSG_Error = "";
                return true;
            }
            catch (Exception ex)
            {
                MSG_Error = ex.Message;
                return false;
            }
        }

        protected static DataTable Leer(SqlCommand pComando)
        {
            DataTable lData = new DataTable();
            using (SqlDataAdapter lAdapter = new SqlDataAdapter(pComando))
                lAdapter.Fill(lData);
            return lData;
        }
    }
}
