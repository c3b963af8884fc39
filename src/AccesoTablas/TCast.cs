/*
 * Writes a CAST of the inner expression. Only the inner expression can add parameters.
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// CAST(x AS type); TypeField.Number is INT.
    /// </summary>
    public class TCast : TExpresion
    {
        public TExpresion Expresion { get; set; }
        public TypeField Tipo { get; set; }

        public TCast(TExpresion pExpresion, TypeField pTipo) : base("")
        {
            Expresion = pExpresion;
            Tipo = pTipo;
        }

        protected override string Texto(TParametros pParametros)
        {
            // TypeField has only Number, so the target type is always written as INT.
            return "CAST(" + Sql(Expresion, pParametros) + " AS INT)";
        }
    }
}
