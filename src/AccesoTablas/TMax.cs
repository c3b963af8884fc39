/*
 * Writes MAX of an expression under the given AS name; a null expression gives MAX(NULL).
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// MAX(x) AS asName.
    /// </summary>
    public class TMax : TExpresion
    {
        public TExpresion Expresion { get; set; }

        public TMax(TExpresion pExpresion, string pAsName) : base(pAsName)
        {
            Expresion = pExpresion;
        }

        protected override string Texto(TParametros pParametros)
        {
            return "MAX(" + Sql(Expresion, pParametros) + ")";
        }
    }
}
