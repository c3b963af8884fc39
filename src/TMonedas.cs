/*
 * Reads currencies from the Monedas table through TQuery and maps rows into TREG_Monedas.
 * Lista_Web returns a list sorted by Nombre and can narrow it by name. Listar loads the rows
 * matching one ID into _Data and ColsList, and ListKey reloads a single record into Cols by its
 * Empresa and ID. Every load goes through Record_Col, which overwrites Cols, so Cols holds the
 * last row mapped. Listar and ListKey turn failures into a false result plus MsgError, while
 * Lista_Web lets exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;

namespace WELVAVEX.ActivosFijos
{
    public class TMonedas : TManagerTable
    {
        #region Propiedades/Campos
        /// <summary>
        /// Supplies the Empresa and ID filters for ListKey and receives the record it loads. Every
        /// Record_Col call resets it.
        /// </summary>
        public TREG_Monedas Cols { get; set; }
        /// <summary>
        /// Lista_Web and Listar both replace this with a new list; it is never cleared in place.
        /// </summary>
        public List<TREG_Monedas> ColsList { get; set; }
        #endregion

        #region Constructores

        public TMonedas(Acceso_Generico pConexion) : base(pConexion)
        {
            Cols = new TREG_Monedas();
            ColsList = new List<TREG_Monedas>();
            MsgError = "";
        }
        #endregion

        /// <summary>
        /// An empty or null pParam.Nombre applies no filter, so every currency is returned. Rows
        /// go into a new ColsList, which is also the list returned.
        /// </summary>
        public List<TREG_Monedas> Lista_Web(ParamFilter pParam)
        {
            ColsList = new List<TREG_Monedas>();
            TQuery Qry = new TQuery(_Transaccion.Conexion);
            //-SELECT
            Qry.Selected(new TField("A", "ID"));
            Qry.Selected(new TField("A", "Empresa"));
            Qry.Selected(new TField("A", "Nombre"));
            Qry.Selected(new TField("A", "Nombre_Corto"));
            Qry.Selected(new TField("A", "Descripcion"));
            Qry.Selected(new TField("A", "Es_Base"));
            //-FROM
            Qry.From(new TFrom("Monedas", "A", true));

            if (!string.IsNullOrEmpty(pParam.Nombre)) {
                // This is the only Where that Lista_Web can add. With no name there is no
                // condition at all, including none on Empresa, unlike ListKey.
                Qry.Where(new TField("A","Nombre"), OperadoresFiltros.Encierra, new TConjunto(pParam.Nombre));
            }

            //-Order by 
            Qry.OrdenBy(new TField("A", "Nombre"));
            // If the query fails to open, the failure is logged and put in MsgError.
            if (Qry.Open())
            {
                foreach (DataRow Row in Qry.Data.Rows)
                {
                    // After the loop Cols is the currency that sorts last by Nombre. When no row
                    // comes back, Cols is unchanged.
                    ColsList.Add(Record_Col(Row));
                }
            }
            else
            {
                Metodos.Save_Msg(this, Qry.MSG_Error, "Lista_Web");
                MsgError = Qry.MSG_Error;
            }
            return ColsList;
        }
        /// <summary>
        /// Returns true only when rows whose ID equals pParam.Id are found; those rows are kept in
        /// _Data and mapped into ColsList. An empty result sets MsgError without logging it. An
        /// exception thrown inside Record_Col, for example by a null Es_Base, is caught and
        /// reported as false.
        /// </summary>
        public bool Listar(ParamFilter pParam)
        {
            try
            {
                TQuery Qry = new TQuery(_Transaccion.Conexion);
                //-SELECT
                Qry.Selected(new TField("A", "ID"));
                Qry.Selected(new TField("A", "Empresa"));
                Qry.Selected(new TField("A", "Nombre"));
                Qry.Selected(new TField("A", "Nombre_Corto"));
                Qry.Selected(new TField("A", "Descripcion"));
                Qry.Selected(new TField("A", "Es_Base"));
                //-FROM
                Qry.From(new TFrom("Monedas", "A", true));
                Qry.Where(new TField("A", "ID"), OperadoresFiltros.Igual, new TValue(pParam.Id));
                //-Order by 
                Qry.OrdenBy("A", "ID");
                if (Qry.Open())
                {
                    if (Qry.RowCount > 0)
                    {
                        _Eof = false;
                        // Clear comes before the add so that Record_Load_List, which reads
                        // Tables[0], maps this query's rows.
                        Clear();
                        _Data.Tables.Add(Qry.Data);
                        Record_Load_List();
                        return true;
                    }
                    else
                    {
                        MsgError = "No hay datos por mostrar";
                        return false;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, Qry.MSG_Error, "Listar");
                    MsgError = Qry.MSG_Error;
                    return false;
                }

            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, "Listar");
                MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Loads one record per row of the first table in _Data into a new ColsList.
        /// </summary>
        private void Record_Load_List()
        {
            ColsList = new List<TREG_Monedas>();
            foreach (DataRow Row in _Data.Tables[0].Rows)
            {
                ColsList.Add(Record_Col(Row));
            }
        }
        /// <summary>
        /// Assumes Tables[0] has at least one row; ListKey calls it only after RowCount is above
        /// zero.
        /// </summary>
        private void Record_Load()
        {
            Cols = Record_Col(_Data.Tables[0].Rows[0]);
        }
        /// <summary>
        /// Replaces Cols as a side effect. Field&lt;bool&gt; throws on a null Es_Base, and
        /// Field&lt;int&gt; throws on a null ID; a null Empresa is mapped as 0.
        /// </summary>
        private TREG_Monedas Record_Col(DataRow pItem)
        {
            Cols = new TREG_Monedas();
            Cols.ID = pItem.Field<int>("ID");
            Cols.Empresa = pItem.Field<int?>("Empresa") ?? 0;
            Cols.Nombre = pItem.Field<string>("Nombre");
            Cols.Nombre_Corto = pItem.Field<string>("Nombre_Corto");
            Cols.Descripcion = pItem.Field<string>("Descripcion");
            Cols.EsBase = pItem.Field<bool>("Es_Base");
            return Cols;
        }

        /// <summary>
        /// Filters by Cols.Empresa and Cols.ID, so a loaded record can be looked up again.
        /// </summary>
        public bool ListKey()
        {
            try
            {
                TQuery Qry = new TQuery(_Transaccion.Conexion);
                //-SELECT
                Qry.Selected(new TField("A", "ID"));
                Qry.Selected(new TField("A", "Empresa"));
                Qry.Selected(new TField("A", "Nombre"));
                Qry.Selected(new TField("A", "Nombre_Corto"));
                Qry.Selected(new TField("A", "Descripcion"));
                Qry.Selected(new TField("A", "Es_Base"));
                //-FROM
                Qry.From(new TFrom("Monedas", "A", true));
                //-WHERE
                Qry.Where(new TField("A", "Empresa"), OperadoresFiltros.Igual, new TValue(Cols.Empresa));
                Qry.Where(new TField("A", "ID"), OperadoresFiltros.Igual, new TValue(Cols.ID));

                if (Qry.Open())
                {
                    if (Qry.RowCount > 0)
                    {
                        // On a match Record_Load replaces Cols with the re-read row. On no match
                        // or a failure, Cols keeps the values that were used as filters.
                        _Eof = false;
                        Clear();
                        _Data.Tables.Add(Qry.Data);
                        Record_Load();
                        return true;
                    }
                    else
                    {
                        Metodos.Save_Msg(this, "No se encontró el registro", "ListKey");
                        MsgError = "No se encontró el registro";
                        return false;
                    }

                }
                else
                {
                    Metodos.Save_Msg(this, Qry.MSG_Error, "ListKey");
                    MsgError = Qry.MSG_Error;
                    return false;
                }

            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, "ListKey");
                MsgError = ex.Message;
                return false;
            }
        }

    }
}
