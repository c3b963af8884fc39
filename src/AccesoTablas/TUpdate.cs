/*
 * Builds and runs an UPDATE. The SET values take the first parameter numbers, followed by FROM and
 * then WHERE. For example, SetValue("Estado", TValue("I")) with Where(TField("Contrato_id") Igual
 * TValue(7)) gives UPDATE T SET Estado = @p0 WHERE Contrato_id = @p1. SET items and conditions
 * accumulate across Execute calls until Clear empties them.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// UPDATE table SET c = e, … [FROM …] [WHERE …].
    /// </summary>
    public class TUpdate : TSentencia<TUpdate>
    {
        private readonly List<KeyValuePair<string, TExpresion>> _Set = new List<KeyValuePair<string, TExpresion>>();

        public string Table { get; set; }

        public TUpdate(Acceso_Generico pConexion) : base(pConexion) { }

        public TUpdate SetValue(string pColumna, TExpresion pExpresion)
        {
            _Set.Add(new KeyValuePair<string, TExpresion>(pColumna, pExpresion));
            return this;
        }

        /// <summary>
        /// Empties the statement, so the same builder can write another one.
        /// </summary>
        public void Clear()
        {
            // Clear leaves Conexion and MSG_Error unchanged. Only the statement text parts are
            // reset.
            Table = null;
            _Set.Clear();
            ClearSentencia();
        }

        public bool Execute()
        {
            TParametros lParametros = new TParametros();
            // SET items are written in the order SetValue added them. An empty SET list still
            // writes UPDATE … SET with nothing after it.
            string lSql = "UPDATE " + Table + " SET "
                + string.Join(", ", _Set.Select(s => s.Key + " = " + TExpresion.Sql(s.Value, lParametros)))
                + FromSql(lParametros) + WhereSql(lParametros);
            return Correr(lSql, lParametros, CommandType.Text, c => c.ExecuteNonQuery());
        }
    }
}
