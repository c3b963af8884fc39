using System.Data;
using WELVAVEX.AccesoDatos;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// Base of every table manager: its transaction and connection, the result tables in _Data
    /// and the last error in MsgError.
    /// </summary>
    public class TManagerTable
    {
        public TTransaccion _Transaccion;
        public DataSet _Data;
        public string MsgError;
        protected bool _Eof;

        public TManagerTable(Acceso_Generico pConexion)
        {
            _Transaccion = new TTransaccion(pConexion);
            _Data = new DataSet();
            _Eof = true;
            MsgError = "";
        }

        /// <summary>
        /// Removes the tables of _Data, so that the next result added is Tables[0].
        /// </summary>
        public void Clear()
        {
            _Data.Tables.Clear();
        }
    }
}
