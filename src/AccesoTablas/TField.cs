namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// A column, alias.name, or a bare expression when the alias is empty.
    /// </summary>
    public class TField : TExpresion
    {
        public string Alias { get; set; }
        public string Name { get; set; }

        public TField(string pName) : this("", pName, "") { }

        public TField(string pAlias, string pName) : this(pAlias, pName, "") { }

        public TField(string pAlias, string pName, string pAsName) : base(pAsName)
        {
            Alias = pAlias;
            Name = pName;
        }

        protected override string Texto(TParametros pParametros)
        {
            return string.IsNullOrEmpty(Alias) ? Name : Alias + "." + Name;
        }
    }
}
