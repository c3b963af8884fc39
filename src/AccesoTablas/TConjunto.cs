namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// The containment pattern of a name search: a parameter holding %text%.
    /// </summary>
    public class TConjunto : TValue
    {
        public TConjunto(string pTexto) : base("%" + pTexto + "%") { }
    }
}
