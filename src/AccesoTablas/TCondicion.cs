/*
 * Writes one comparison for a WHERE or ON list as left, operator, right. A missing side is written
 * as NULL, so Is with a null Right gives "x IS NULL".
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// One condition of a WHERE or ON: left operator right; IS with no right side is IS NULL.
    /// </summary>
    public class TCondicion
    {
        public TExpresion Left { get; set; }
        public OperadoresFiltros Operador { get; set; }
        public TExpresion Right { get; set; }

        public TCondicion(TExpresion pLeft, OperadoresFiltros pOperador, TExpresion pRight)
        {
            Left = pLeft;
            Operador = pOperador;
            Right = pRight;
        }

        public string ToSql(TParametros pParametros)
        {
            string lOperador;
            // Como, Encierra and Like all become LIKE, and the wildcards must come from the right
            // value. For example, TField("C","Nombre") Encierra TConjunto("ana") gives C.Nombre
            // LIKE @p0 with @p0 set to %ana%. Igual, IgualQue and any other value become =.
            switch (Operador)
            {
                case OperadoresFiltros.Diferente: lOperador = "<>"; break;
                case OperadoresFiltros.Como:
                case OperadoresFiltros.Encierra:
                case OperadoresFiltros.Like: lOperador = "LIKE"; break;
                case OperadoresFiltros.Is: lOperador = "IS"; break;
                default: lOperador = "="; break;
            }
            return TExpresion.Sql(Left, pParametros) + " " + lOperador + " " + TExpresion.Sql(Right, pParametros);
        }
    }
}
