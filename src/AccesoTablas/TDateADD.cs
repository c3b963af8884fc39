/*
 * Writes DATEADD on a date expression. PartOfDate has only Month, so the part is always written as
 * MONTH.
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// DATEADD(part, amount, x).
    /// </summary>
    public class TDateADD : TExpresion
    {
        public TExpresion Expresion { get; set; }
        public TExpresion Cantidad { get; set; }
        public PartOfDate Parte { get; set; }

        public TDateADD(TExpresion pExpresion, TExpresion pCantidad, PartOfDate pParte, string pAsName) : base(pAsName)
        {
            Expresion = pExpresion;
            Cantidad = pCantidad;
            Parte = pParte;
        }

        protected override string Texto(TParametros pParametros)
        {
            // Cantidad is written before Expresion, as DATEADD expects. So
            // TDateADD(TField("C","Fecha"), TValue(1), Month, "Sig") gives DATEADD(MONTH, @p0,
            // C.Fecha) AS Sig.
            return "DATEADD(MONTH, " + Sql(Cantidad, pParametros) + ", " + Sql(Expresion, pParametros) + ")";
        }
    }
}
