/*
 * Writes LTRIM(RTRIM(x)) with no AS name; a null expression gives LTRIM(RTRIM(NULL)).
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// LTRIM(RTRIM(x)).
    /// </summary>
    public class TTrim : TExpresion
    {
        public TExpresion Expresion { get; set; }

        public TTrim(TExpresion pExpresion) : base("")
        {
            Expresion = pExpresion;
        }

        protected override string Texto(TParametros pParametros)
        {
            return "LTRIM(RTRIM(" + Sql(Expresion, pParametros) + "))";
        }
    }
}
