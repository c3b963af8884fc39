using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// The parameters of one command: every value goes in as @p0, @p1, … in the order written.
    /// </summary>
    public class TParametros
    {
        public List<SqlParameter> Lista { get; } = new List<SqlParameter>();

        public string Add(object pValor)
        {
            string lNombre = "@p" + Lista.Count;
            Lista.Add(new SqlParameter(lNombre, pValor ?? DBNull.Value));
            return lNombre;
        }
    }
}
