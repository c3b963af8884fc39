/*
 * Builds and runs a DELETE on Table, with the FROM parameters numbered before the WHERE
 * parameters. With no Where or WhereOR conditions there is no WHERE clause, so every row of Table
 * is removed. A failure returns false and leaves the server message in MSG_Error.
 */
using System.Data;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// DELETE FROM table [FROM …] [WHERE …].
    /// </summary>
    public class TDelete : TSentencia<TDelete>
    {
        public string Table { get; set; }

        public TDelete(Acceso_Generico pConexion) : base(pConexion) { }

        public bool Execute()
        {
            TParametros lParametros = new TParametros();
            string lSql = "DELETE FROM " + Table + FromSql(lParametros) + WhereSql(lParametros);
            return Correr(lSql, lParametros, CommandType.Text, c => c.ExecuteNonQuery());
        }
    }
}
