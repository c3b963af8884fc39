using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// INSERT INTO table (…) VALUES (…), or INSERT INTO table (…) SELECT … FROM … when From is
    /// given, followed in the same batch by SELECT SCOPE_IDENTITY().
    /// </summary>
    public class TInsert : TSentencia<TInsert>
    {
        private readonly List<KeyValuePair<string, TExpresion>> _Into = new List<KeyValuePair<string, TExpresion>>();

        public string Table { get; set; }

        /// <summary>
        /// The identity value that the last Execute gave its new row, 0 for a table without one.
        /// </summary>
        public int Identity { get; private set; }

        public TInsert(Acceso_Generico pConexion) : base(pConexion) { }

        public TInsert Into(string pColumna, TExpresion pExpresion)
        {
            _Into.Add(new KeyValuePair<string, TExpresion>(pColumna, pExpresion));
            return this;
        }

        public bool Execute()
        {
            TParametros lParametros = new TParametros();
            string lColumnas = string.Join(", ", _Into.Select(i => i.Key));
            string lValores = string.Join(", ", _Into.Select(i => TExpresion.Sql(i.Value, lParametros)));
            string lSql = "INSERT INTO " + Table + " (" + lColumnas + ") " + (HasFrom
                ? "SELECT " + lValores + FromSql(lParametros) + WhereSql(lParametros)
                : "VALUES (" + lValores + ")") + "; SELECT SCOPE_IDENTITY()";
            return Correr(lSql, lParametros, CommandType.Text, c =>
            {
                object lIdentity = c.ExecuteScalar();
                Identity = lIdentity == null || lIdentity == DBNull.Value ? 0 : Convert.ToInt32(lIdentity);
            });
        }
    }
}
