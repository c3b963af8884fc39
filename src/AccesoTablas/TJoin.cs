/*
 * Writes a JOIN clause whose ON conditions are added through Where and joined with AND.
 * TSentencia.From places it after the entry written before it.
 */
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// INNER|LEFT|RIGHT|FULL JOIN table alias ON c1 AND c2 …, the conditions given by Where.
    /// </summary>
    public class TJoin
    {
        public TTipoJoin Tipo { get; set; }
        public string Table { get; set; }
        public string Alias { get; set; }
        public List<TCondicion> Condiciones { get; } = new List<TCondicion>();

        public TJoin(TTipoJoin pTipo, string pTable, string pAlias)
        {
            Tipo = pTipo;
            Table = pTable;
            Alias = pAlias;
        }

        public TJoin Where(TExpresion pLeft, OperadoresFiltros pOperador, TExpresion pRight)
        {
            Condiciones.Add(new TCondicion(pLeft, pOperador, pRight));
            return this;
        }

        public string ToSql(TParametros pParametros)
        {
            // InnerJoin, and any value other than Left, Right or Full, is written as INNER.
            string lTipo = Tipo == TTipoJoin.Left ? "LEFT" : Tipo == TTipoJoin.Right ? "RIGHT" : Tipo == TTipoJoin.Full ? "FULL" : "INNER";
            // For example, Left on "Proveedores" with alias P and one condition gives LEFT JOIN
            // Proveedores P ON P.ID = @p0.
            return lTipo + " JOIN " + Table.Trim() + " " + Alias + " ON " + string.Join(" AND ", Condiciones.Select(c => c.ToSql(pParametros)));
        }
    }
}
