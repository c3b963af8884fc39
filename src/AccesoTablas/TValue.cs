namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// A value, always sent as a parameter (null as DBNull).
    /// </summary>
    public class TValue : TExpresion
    {
        public object Value { get; set; }

        public TValue(object pValue) : this(pValue, "") { }

        public TValue(object pValue, string pAsName) : base(pAsName)
        {
            Value = pValue;
        }

        protected override string Texto(TParametros pParametros)
        {
            return pParametros.Add(Value);
        }
    }
}
