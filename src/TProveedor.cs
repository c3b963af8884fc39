/*
 * Reads suppliers from cxp_proveedores through TQuery and maps each row into TREG_Proveedores.
 * Lista_Web searches within one company by numeric ID or by name. Listar loads the rows for one ID
 * into _Data and ColsList, and ListKey reloads a single supplier into Cols by its Empresa and ID.
 * Record_Col maps every row and overwrites Cols each time, so Cols holds the last row mapped.
 * Listar and ListKey report failures through false and MsgError, while Lista_Web returns what it
 * gathered and lets exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;
namespace WELVAVEX.ActivosFijos
{
    public class TProveedor : TManagerTable
    {
        #region Propiedades/Campos
        /// <summary>
        /// Supplies Empresa and ID to ListKey and receives its result. Every row that is mapped
        /// replaces it.
        /// </summary>
        public TREG_Proveedores Cols { get; set; }
        public List<TREG_Proveedores> ColsList { get; set; }
        #endregion

        #region Constructores

        public TProveedor(Acceso_Generico pConexion) : base(pConexion)
        {
            Cols = new TREG_Proveedores();
            ColsList = new List<TREG_Proveedores>();
            MsgError = "";
        }
        #endregion

        public List<TREG_Proveedores> Lista_Web(ParamFilter pParam)
        {
            // Receives the parsed search text when pParam.Nombre is a whole number.
            int intNumero = 0;
            ColsList = new List<TREG_Proveedores>();
            TQuery Qry = new TQuery(_Transaccion.Conexion);
            //-SELECT
            Qry.Selected(new TField("A", "ID"));
            Qry.Selected(new TField("A", "Empresa"));
            Qry.Selected(new TField("A", "Nombre"));
            Qry.Selected(new TField("A", "Cedula"));
            //-FROM
            Qry.From(new TFrom("cxp_proveedores", "A", true));

            // The company condition is added on every call; one text condition may follow it.
            Qry.Where(new TField("A", "Empresa"), OperadoresFiltros.Igual, new TValue(pParam.Empresa));
            // int.TryParse picks the search mode. "42" and " 42 " become ID = 42, and "-5" becomes
            // ID = -5. "Acme 42" fails to parse and becomes a name search. Null or empty also
            // fails to parse, so no text condition is added.
            if (int.TryParse(pParam.Nombre, out intNumero))
            {
                Qry.Where(new TField("A", "ID"), OperadoresFiltros.Igual, new TValue(intNumero));
            }
            else if (!string.IsNullOrEmpty(pParam.Nombre))
            {
                Qry.Where(new TField("A","Nombre"), OperadoresFiltros.Encierra, new TConjunto(pParam.Nombre));
            }
            //-Order by 
            Qry.OrdenBy(new TField("A", "Nombre"));
            if (Qry.Open())
            {
                // Rows go into the new ColsList, which is also the list returned.
                foreach (DataRow Row in Qry.Data.Rows)
                {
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
        /// Loads the suppliers whose ID equals pParam.Id into _Data and ColsList, without the
        /// company condition that Lista_Web and ListKey use. Returns true only when rows exist. An
        /// empty result sets MsgError without logging it, while failures and exceptions are logged
        /// first.
        /// </summary>
        public bool Listar(ParamFilter pParam)
        {
            try
            {
                TQuery Qry = new TQuery(_Transaccion.Conexion);
                //-SELECT
                Qry.Selected(new TField("A", "ID"));
                Qry.Selected(new TField("A","Empresa"));
                Qry.Selected(new TField("A","Nombre"));
                Qry.Selected(new TField("A", "Cedula"));
                //-FROM
                Qry.From(new TFrom("cxp_proveedores", "A", true));
                Qry.Where(new TField("A", "ID"), OperadoresFiltros.Igual, new TValue(pParam.Id));

                //-Order by 
                Qry.OrdenBy("A", "ID");
                if (Qry.Open())
                {
                    if (Qry.RowCount > 0)
                    {
                        _Eof = false;
                        // Clear comes before the add so that Tables[0], which Record_Load_List
                        // reads, is this result.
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
            ColsList = new List<TREG_Proveedores>();
            foreach (DataRow Row in _Data.Tables[0].Rows)
            {
                ColsList.Add(Record_Col(Row));
            }
        }
        /// <summary>
        /// Needs a row in Tables[0]; ListKey calls it only when RowCount is above zero.
        /// </summary>
        private void Record_Load()
        {
            Cols = Record_Col(_Data.Tables[0].Rows[0]);
        }
        /// <summary>
        /// Field&lt;int&gt; throws on a null ID or Empresa. Listar and ListKey catch that
        /// exception, but Lista_Web does not. A null Nombre or Cedula comes through as null.
        /// </summary>
        private TREG_Proveedores Record_Col(DataRow pItem)
        {
            Cols = new TREG_Proveedores();
            Cols.ID = pItem.Field<int>("ID");
            Cols.Empresa = pItem.Field<int>("Empresa");
            Cols.Nombre = pItem.Field<string>("Nombre");
            Cols.Cedula = pItem.Field<string>("Cedula");
            return Cols;
        }

        /// <summary>
        /// Looks up one supplier by Cols.Empresa and Cols.ID. A match replaces Cols with the fresh
        /// row and returns true. Otherwise Cols keeps the filter values, and the reason is both
        /// logged and stored in MsgError.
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
                Qry.Selected(new TField("A", "Cedula"));
                //-FROM
                Qry.From(new TFrom("cxp_proveedores", "A", true));
                //-WHERE
                Qry.Where(new TField("A", "Empresa"), OperadoresFiltros.Igual, new TValue(Cols.Empresa));
                Qry.Where(new TField("A", "ID"), OperadoresFiltros.Igual, new TValue(Cols.ID));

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
