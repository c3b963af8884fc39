using System.Data.SqlClient;
using WELVAVEX.AccesoTablas;

namespace WELVAVEX.AccesoDatos
{
    /// <summary>
    /// The transaction of a table manager. While it is open, every command of its Conexion runs
    /// inside it; Commit and RollBack close it, and a RollBack with none open does nothing.
    /// </summary>
    public class TTransaccion
    {
        public Acceso_Generico Conexion { get; private set; }

        public TTransaccion(Acceso_Generico pConexion)
        {
            Conexion = pConexion;
        }

        public void BeginTransaction()
        {
            SqlConnection lConexion = new SqlConnection(Conexion.StringDeConexion);
            lConexion.Open();
            Conexion.Transaccion = lConexion.BeginTransaction();
        }

        public void Commit()
        {
            Terminar(true);
        }

        public void RollBack()
        {
            Terminar(false);
        }

        private void Terminar(bool pConfirmar)
        {
            SqlTransaction lTransaccion = Conexion.Transaccion;
            if (lTransaccion == null)
                return;
            Conexion.Transaccion = null;
            SqlConnection lConexion = lTransaccion.Connection;
            try
            {
                if (pConfirmar)
                    lTransaccion.Commit();
                else
                    lTransaccion.Rollback();
            }
            finally
            {
                lConexion.Dispose();
            }
        }
    }
}
