/*
 * Reads departments from PL_Departamentos through TQuery and maps each row into a
 * TREG_DepartamentoActivo. Lista_Web returns a sorted list built straight from the query. Listar
 * and ListKey instead put the result into the inherited _Data and then fill ColsList or Cols from
 * its first table. Record_Col maps every row and overwrites Cols on each call, so after any load
 * Cols holds the last row mapped. Lista_Web and ListKey read their filter values from Cols, so
 * Cols must be set before either runs. Listar and ListKey catch exceptions and report them through
 * MsgError, while Lista_Web has no catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;

namespace WELVAVEX.ActivosFijos
{
    public class TDepartamentos : TManagerTable
    {
        #region Propiedades/Campos
        /// <summary>
        /// Filter input for Lista_Web and ListKey, and the record ListKey loads. Every Record_Col
        /// call also replaces it.
        /// </summary>
        public TREG_DepartamentoActivo Cols { get; set; }
        /// <summary>
        /// Lista_Web and Listar each swap in a new list instead of clearing the old one, so a list
        /// reference a caller already holds keeps its old contents.
        /// </summary>
        public List<TREG_DepartamentoActivo> ColsList { get; set; }
        #endregion

        #region Constructores

        public TDepartamentos(Acceso_Generico pConexion) : base(pConexion)
        {
            Cols = new TREG_DepartamentoActivo();
            ColsList = new List<TREG_DepartamentoActivo>();
            MsgError = "";
        }
        #endregion

        /// <summary>
        /// Filters by Cols.Empresa and Cols.Area, so set both before calling. Rows go into a new
        /// ColsList, which is also the list returned.
        /// </summary>
        public List<TREG_DepartamentoActivo> Lista_Web()
        {
            ColsList = new List<TREG_DepartamentoActivo>();
            TQuery Qry = new TQuery(_Transaccion.Conexion);
            //-SELECT
            Qry.Selected(new TField("A","ID"));
            Qry.Selected(new TField("A","Empresa"));
            Qry.Selected(new TField("A","Area"));
            Qry.Selected(new TField("A", "Descripcion"));
            //-FROM
            Qry.From(new TFrom("PL_Departamentos", "A", true));
            Qry.Where(new TField("A", "Empresa"), OperadoresFiltros.Igual, new TValue(Cols.Empresa));
            Qry.Where(new TField("A", "Area"), OperadoresFiltros.Igual, new TValue(Cols.Area));
            //-Order by 
            Qry.OrdenBy(new TField("A","Descripcion"));
            // If the query fails to open, the failure is logged and the list comes back empty.
            if (Qry.Open())
            {
                foreach (DataRow Row in Qry.Data.Rows)
                {
                    // Record_Col also replaces Cols, so after the loop Cols is the last department
                    // in Descripcion order. When no row comes back, Cols is left as it was.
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
        /// Loads the departments whose ID equals pParam.Id into _Data and ColsList, and returns
        /// true only when at least one row came back. An empty result sets MsgError without logging
        /// it, while a failed open or an exception is logged before it is stored in MsgError.
        /// </summary>
        public bool Listar(ParamFilter pParam)
        {
            try
            {
                TQuery Qry = new TQuery(_Transaccion.Conexion);
                //-SELECT
                Qry.Selected(new TField("A", "ID"));
                Qry.Selected(new TField("A", "Empresa"));
                Qry.Selected(new TField("A", "Area"));
                Qry.Selected(new TField("A", "Descripcion"));
                //-FROM
                Qry.From(new TFrom("PL_Departamentos", "A", true));
                Qry.Where(new TField("A", "ID"), OperadoresFiltros.Igual, new TValue(pParam.Id));

                //-Order by 
                Qry.OrdenBy("A", "ID");
                if (Qry.Open())
                {
                    if (Qry.RowCount > 0)
                    {
                        // Clear runs before the add so that Record_Load_List, which reads
                        // Tables[0], maps this query's rows.
                        _Eof = false;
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
                // Also catches mapping errors, such as Field<int> meeting a null ID, Empresa or
                // Area. By that point _Data already holds the new table.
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
            ColsList = new List<TREG_DepartamentoActivo>();
            foreach (DataRow Row in _Data.Tables[0].Rows)
            {
                ColsList.Add(Record_Col(Row));
            }
        }
        /// <summary>
        /// Maps only the first row of Tables[0] into Cols, so the caller must make sure a row
        /// exists, as ListKey does with its RowCount check.
        /// </summary>
        private void Record_Load()
        {
            Cols = Record_Col(_Data.Tables[0].Rows[0]);
        }
        /// <summary>
        /// Lookups such as "Id" find the selected ID column because DataRow column lookup ignores
        /// case when names are unique. A new record is stored in Cols and also returned.
        /// </summary>
        private TREG_DepartamentoActivo Record_Col(DataRow pItem)
        {
            Cols = new TREG_DepartamentoActivo();
            Cols.Id = pItem.Field<int>("Id");
            Cols.Empresa = pItem.Field<int>("Empresa");
            Cols.Area = pItem.Field<int>("Area");
            Cols.Descripcion = pItem.Field<string>("Descripcion");
            return Cols;
        }

        /// <summary>
        /// Re-reads one department by Cols.Empresa and Cols.Id. On a match Cols becomes the fresh
        /// row and the method returns true. Otherwise Cols keeps the filter values, MsgError holds
        /// the reason and, unlike in Listar, a missing row is also logged.
        /// </summary>
        public bool ListKey()
        {
            try
            {
                TQuery Qry = new TQuery(_Transaccion.Conexion);
                //-SELECT
                Qry.Selected(new TField("A", "ID"));
                Qry.Selected(new TField("A", "Empresa"));
                Qry.Selected(new TField("A", "Area"));
                Qry.Selected(new TField("A", "Descripcion"));
                //-FROM
                Qry.From(new TFrom("PL_Departamentos", "A", true));
                //-WHERE
                Qry.Where(new TField("A", "Empresa"), OperadoresFiltros.Igual, new TValue(Cols.Empresa));
                Qry.Where(new TField("A", "ID"), OperadoresFiltros.Igual, new TValue(Cols.Id));

                if (Qry.Open())
                {
                    if (Qry.RowCount > 0)
                    {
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
