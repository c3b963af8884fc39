/*
 * Holds the FROM entries and the WHERE conditions shared by SELECT, INSERT … SELECT, UPDATE and
 * DELETE, and writes them as text plus parameters. Each derived statement writes its own part
 * first and then calls FromSql and WhereSql in that order, so parameter numbers follow the
 * statement's reading order. TFrom and TJoin entries share one list, so the order in which From is
 * called is the order they are written.
 */
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// The FROM list and the WHERE conditions of a statement. Where conditions are ANDed; the
    /// WhereOR conditions form one parenthesised OR group ANDed with them.
    /// </summary>
    public abstract class TSentencia<T> : TComando where T : TSentencia<T>
    {
        private readonly List<object> _From = new List<object>();
        private readonly List<TCondicion> _Where = new List<TCondicion>();
        private readonly List<TCondicion> _WhereOR = new List<TCondicion>();

        protected TSentencia(Acceso_Generico pConexion) : base(pConexion) { }

        public T From(TFrom pFrom)
        {
            _From.Add(pFrom);
            // The cast returns the derived builder, so a chained call such as
            // Where(...).OrdenBy(...) on a TQuery keeps the TQuery type.
            return (T)this;
        }

        public T From(TJoin pJoin)
        {
            _From.Add(pJoin);
            return (T)this;
        }

        public T Where(TExpresion pLeft, OperadoresFiltros pOperador, TExpresion pRight)
        {
            _Where.Add(new TCondicion(pLeft, pOperador, pRight));
            return (T)this;
        }

        public T WhereOR(TExpresion pLeft, OperadoresFiltros pOperador, TExpresion pRight)
        {
            _WhereOR.Add(new TCondicion(pLeft, pOperador, pRight));
            return (T)this;
        }

        protected void ClearSentencia()
        {
            _From.Clear();
            _Where.Clear();
            _WhereOR.Clear();
        }

        protected bool HasFrom
        {
            get { return _From.Count > 0; }
        }

        /// <summary>
        /// " FROM a A, b B LEFT JOIN c C ON …", or "" with no FROM list.
        /// </summary>
        protected string FromSql(TParametros pParametros)
        {
            string lSql = "";
            foreach (object lItem in _From)
            {
                // A join is appended with a space and no comma, which attaches it to the entry
                // before it, so a TJoin needs a TFrom ahead of it. Only TFrom entries are
                // comma-separated. For example, a A, then LEFT JOIN c C, then b B gives FROM a A
                // LEFT JOIN c C ON …, b B.
                TJoin lJoin = lItem as TJoin;
                if (lJoin != null)
                    lSql += " " + lJoin.ToSql(pParametros);
                else
                    lSql += (lSql == "" ? "" : ",") + " " + ((TFrom)lItem).ToSql(pParametros);
            }
            return lSql == "" ? "" : " FROM" + lSql;
        }

        protected string WhereSql(TParametros pParametros)
        {
            // Where conditions are written before the OR group, so they take the lower parameter
            // numbers. For example, a = 1, then WhereOR b = 2 and c = 3, gives WHERE a = @p0 AND
            // (b = @p1 OR c = @p2).
            List<string> lCondiciones = _Where.Select(c => c.ToSql(pParametros)).ToList();
            if (_WhereOR.Count > 0)
                lCondiciones.Add("(" + string.Join(" OR ", _WhereOR.Select(c => c.ToSql(pParametros))) + ")");
            return lCondiciones.Count == 0 ? "" : " WHERE " + string.Join(" AND ", lCondiciones);
        }
    }
}
