/*
 * Builds a SELECT from the selected expressions, the inherited FROM and WHERE, and the ORDER BY
 * list. Open runs it and loads the first result into Data. ToSql is public because TFrom embeds a
 * query as a subquery, passing in the outer statement's TParametros. Parameters number in writing
 * order: select list, then FROM, then WHERE. For example, Selected(TValue(5)) with Where(x Igual
 * TValue("a")) gives SELECT @p0 ... WHERE x = @p1.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// SELECT [TOP n] … FROM … WHERE … ORDER BY …. Open fills Data and RowCount.
    /// </summary>
    public class TQuery : TSentencia<TQuery>
    {
        private readonly List<TExpresion> _Selected = new List<TExpresion>();
        private readonly List<string> _Orden = new List<string>();

        public int Top { get; set; }
        public DataTable Data { get; private set; }
        public int RowCount { get; private set; }

        public TQuery(Acceso_Generico pConexion) : base(pConexion)
        {
            Data = new DataTable();
        }

        public TQuery Selected(TExpresion pExpresion)
        {
            _Selected.Add(pExpresion);
            return this;
        }

        public TQuery OrdenBy(TField pField)
        {
            return OrdenBy(pField, TipoOrden.Ascendente);
        }

        public TQuery OrdenBy(TField pField, TipoOrden pOrden)
        {
            // Passing null as the parameters works here because a TField writes only its alias and
            // name and never adds a parameter.
            _Orden.Add(pField.ToSql(null) + (pOrden == TipoOrden.Descendente ? " DESC" : " ASC"));
            return this;
        }

        public TQuery OrdenBy(string pAlias, string pName)
        {
            return OrdenBy(new TField(pAlias, pName), TipoOrden.Ascendente);
        }

        public TQuery OrdenBy(string pAlias, string pName, TipoOrden pOrden)
        {
            return OrdenBy(new TField(pAlias, pName), pOrden);
        }

        public string ToSql(TParametros pParametros)
        {
            // Top of 0 or below writes no TOP, so every matching row is returned.
            string lSql = "SELECT " + (Top > 0 ? "TOP " + Top + " " : "")
                + string.Join(", ", _Selected.Select(s => s.ToSql(pParametros)))
                + FromSql(pParametros) + WhereSql(pParametros);
            return _Orden.Count == 0 ? lSql : lSql + " ORDER BY " + string.Join(", ", _Orden);
        }

        public bool Open()
        {
            TParametros lParametros = new TParametros();
            string lSql = ToSql(lParametros);
            // Data is replaced only when the read succeeds. After a failure it keeps the previous
            // result, while RowCount drops to 0 and MSG_Error holds the message.
            bool lOk = Correr(lSql, lParametros, CommandType.Text, c => Data = Leer(c));
            RowCount = lOk ? Data.Rows.Count : 0;
            return lOk;
        }
    }
}
