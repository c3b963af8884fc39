/*
 * Lists the areas linked to one company by joining Pl_Areas with PL_Area_Empresa on the area Id
 * and filtering by that company, and returns the Id and Descripcion of each area.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;

namespace WELVAVEX.ActivosFijos
{
    public class TAreaActivo : TManagerTable
    {
        #region Parametros
        public TREG_AreaActivo Cols { get; set; }

        public List<TREG_AreaActivo> ColsList { get; set; }
        #endregion

        #region Metodos

        public TAreaActivo(Acceso_Generico pConexion)
            : base(pConexion)
        {
            this.Cols = new TREG_AreaActivo();
            this.ColsList = new List<TREG_AreaActivo>();
            this.MsgError = "";
        }

        /// <summary>
        /// Returns a new list and leaves Cols, ColsList and _Data untouched. An empty result and a
        /// failed query both give an empty list, but only a failure sets MsgError. There is no
        /// try/catch, so exceptions from the query or the casts reach the caller.
        /// </summary>
        public List<TREG_AreaActivo> Area_Lista(ParamFilter Param)
        {
            List<TREG_AreaActivo> Result = new List<TREG_AreaActivo>();

            TJoin Join = new TJoin(TTipoJoin.InnerJoin, "PL_Area_Empresa ", "B");
            Join.Where(new TField("A", "Id"), OperadoresFiltros.Igual, new TField("B", "Area"));

            TQuery StrSql = new TQuery(this._Transaccion.Conexion);
            StrSql.Selected(new TField("A", "ID"));
            StrSql.Selected(new TField("A", "Descripcion"));

            StrSql.From(new TFrom("Pl_Areas", "A", true));
            StrSql.From(Join);

            StrSql.Where(new TField("B", "Empresa"), OperadoresFiltros.Igual, new TValue(Param.Empresa));
            


            if (StrSql.Open())
            {
                if (StrSql.RowCount > 0)
                {
                    // The direct casts require non-null Id and Descripcion; a database null in
                    // either throws.
                    Result = StrSql.Data.AsEnumerable().Select(A => new TREG_AreaActivo
                    {
                        Id = (int)A["Id"],
                        Descripcion = (string)A["Descripcion"]
                    }).ToList();
                }
            }
            else
            {
                // The failure is logged under the name Listar.
                Metodos.Save_Msg(this, StrSql.MSG_Error, "Listar");
                this.MsgError = StrSql.MSG_Error;
            }

            return Result;   

        }

        #endregion

    }
}
