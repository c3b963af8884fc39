/*
 * Writes one entry of a FROM list, either a named table or a subquery, each followed by its alias.
 * NoLock adds the WITH (NOLOCK) table hint.
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// A table (table alias [WITH (NOLOCK)]) or a subquery ((subquery) alias) of a FROM list.
    /// </summary>
    public class TFrom
    {
        public string Table { get; set; }
        public TQuery Query { get; set; }
        public string Alias { get; set; }
        public bool NoLock { get; set; }

        public TFrom(string pTable, string pAlias) : this(pTable, pAlias, false) { }

        public TFrom(string pTable, string pAlias, bool pNoLock)
        {
            Table = pTable;
            Alias = pAlias;
            NoLock = pNoLock;
        }

        public TFrom(TQuery pQuery, string pAlias)
        {
            Query = pQuery;
            Alias = pAlias;
        }

        public string ToSql(TParametros pParametros)
        {
            // Query wins over Table when both are set. A subquery writes into the same
            // TParametros, so its values continue the outer statement's @p numbering.
            string lOrigen = Query != null ? "(" + Query.ToSql(pParametros) + ")" : Table.Trim();
            return lOrigen + " " + Alias + (NoLock ? " WITH (NOLOCK)" : "");
        }
    }
}
