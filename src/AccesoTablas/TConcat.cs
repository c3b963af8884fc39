/*
 * Writes a three-argument CONCAT. The separator always goes in as a parameter, and a null
 * expression on either side is written as NULL.
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// CONCAT(left, separator, right); the separator goes as a parameter.
    /// </summary>
    public class TConcat : TExpresion
    {
        public TExpresion Left { get; set; }
        public TExpresion Right { get; set; }
        public string Separator { get; set; }

        public TConcat(TExpresion pLeft, TExpresion pRight, string pSeparator) : this(pLeft, pRight, "", pSeparator) { }

        public TConcat(TExpresion pLeft, TExpresion pRight, string pAsName, string pSeparator) : base(pAsName)
        {
            Left = pLeft;
            Right = pRight;
            Separator = pSeparator;
        }

        protected override string Texto(TParametros pParametros)
        {
            // Left is written before the separator is added, so parameters number in reading
            // order: for example, TConcat(TValue("A"), TValue("B"), "-") gives CONCAT(@p0, @p1,
            // @p2) with @p1 holding "-".
            string lLeft = Sql(Left, pParametros);
            string lSeparator = pParametros.Add(Separator);
            return "CONCAT(" + lLeft + ", " + lSeparator + ", " + Sql(Right, pParametros) + ")";
        }
    }
}
