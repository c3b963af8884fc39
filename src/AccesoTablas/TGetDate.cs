namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// GETDATE(): the database server's current date and time.
    /// </summary>
    public class TGetDate : TExpresion
    {
        public TGetDate() : base("") { }

        protected override string Texto(TParametros pParametros)
        {
            return "GETDATE()";
        }
    }
}
