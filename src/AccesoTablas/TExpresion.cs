namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// A piece of a statement: a column, a value or a function. It writes its T-SQL text and hands
    /// its values to the command's parameters; AsName, when set, follows as AS AsName.
    /// </summary>
    public abstract class TExpresion
    {
        public string AsName { get; set; }

        protected TExpresion(string pAsName)
        {
            AsName = pAsName;
        }

        protected abstract string Texto(TParametros pParametros);

        public string ToSql(TParametros pParametros)
        {
            string lTexto = Texto(pParametros);
            return string.IsNullOrEmpty(AsName) ? lTexto : lTexto + " AS " + AsName;
        }

        internal static string Sql(TExpresion pExpresion, TParametros pParametros)
        {
            return pExpresion == null ? "NULL" : pExpresion.ToSql(pParametros);
        }
    }
}
