/*
 * Writes CONVERT to VARCHAR(30), with an optional numeric style. The two shorter constructors pass
 * an empty style, an empty AS name, or both.
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// CONVERT(VARCHAR(30), x[, style]); the style is a number such as 112 (yyyymmdd).
    /// </summary>
    public class TConvertToString : TExpresion
    {
        public TExpresion Expresion { get; set; }
        public string Style { get; set; }

        public TConvertToString(TExpresion pExpresion) : this(pExpresion, "", "") { }

        public TConvertToString(TExpresion pExpresion, string pStyle) : this(pExpresion, pStyle, "") { }

        public TConvertToString(TExpresion pExpresion, string pStyle, string pAsName) : base(pAsName)
        {
            Expresion = pExpresion;
            Style = pStyle;
        }

        protected override string Texto(TParametros pParametros)
        {
            // Style is parsed as an int, so only a number reaches the SQL text, and a non-numeric
            // style throws FormatException while the statement is built. For example, "112" gives
            // CONVERT(VARCHAR(30), C.Fecha, 112).
            string lStyle = string.IsNullOrEmpty(Style) ? "" : ", " + int.Parse(Style);
            return "CONVERT(VARCHAR(30), " + Sql(Expresion, pParametros) + lStyle + ")";
        }
    }
}
