/*
 * Runs the stored procedure named in SpName. With ResultData set, the first result set replaces
 * Data; otherwise the call only executes. A failure returns false, keeps the previous Data and
 * leaves the message in MSG_Error.
 */
using System.Data;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// Runs the stored procedure SpName; with ResultData its first result fills Data.
    /// </summary>
    public class TStoreProcedure : TComando
    {
        public string SpName { get; set; }
        public bool ResultData { get; set; }
        public DataTable Data { get; private set; }

        public TStoreProcedure(Acceso_Generico pConexion) : base(pConexion)
        {
            Data = new DataTable();
        }

        public bool Execute()
        {
            // An empty TParametros is passed, so the procedure is always called with no
            // parameters.
            return Correr(SpName, new TParametros(), CommandType.StoredProcedure, c =>
            {
                if (ResultData)
                    Data = Leer(c);
                else
                    c.ExecuteNonQuery();
            });
        }
    }
}
