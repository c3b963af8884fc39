/*
 * Reads rows of the AF_Clases table through the inherited transaction's connection and maps them
 * into TREG_Clase records. Lista_Web returns a company's rows, optionally narrowed by a
 * description pattern, without touching _Data. Listar and ListKey first load their result into
 * _Data, then into ColsList or Cols through the Record_ helpers. Record_Col serves all three
 * methods and overwrites Cols with each row it maps.
 */
using System;
using System.Collections.Generic;
using System.Data;

using WELVAVEX.Mensajes;
using WELVAVEX.AccesoTablas;

namespace WELVAVEX.ActivosFijos
{
    public class TClases: TManagerTable
    {
        #region Parametros

        /// <summary>
        /// Supplies id_empresa and id_clase to ListKey and receives its result; each Record_Col
        /// call also replaces it.
        /// </summary>
        public TREG_Clase Cols { get; set; }

        public List<TREG_Clase> ColsList { get; set; }


        #endregion

        #region Metodos

        /// <summary>
        /// Starts with an empty record, an empty list and no error text, so callers can read these
        /// before any query.
        /// </summary>
        public TClases(Acceso_Generico pConexion)
            : base(pConexion)
        {
            this.Cols = new TREG_Clase();
            this.ColsList = new List<TREG_Clase>();
            this.MsgError = "";


           
        }


        /// <summary>
        /// Lists a company's classes ordered by description into a new ColsList, which is also
        /// returned. On a failed query the list is empty and MsgError holds the reason.
        /// </summary>
        public List<TREG_Clase> Lista_Web(ParamFilter pParam) {

            this.ColsList = new List<TREG_Clase>();
            TQuery StrSql = new TQuery(this._Transaccion.Conexion);
            StrSql.Selected(new TField("A", "id_empresa"));
            StrSql.Selected(new TField("A", "id_clase"));
            StrSql.Selected(new TField("A", "des_clase"));

            StrSql.From(new TFrom("AF_Clases", "A", true));
            // The company filter is always applied, so a pParam.Empresa of 0 matches only rows
            // whose id_empresa is 0.
            StrSql.Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TValue (pParam.Empresa));
            // The filter is applied only when Nombre is set, and its pattern is taken from Nombre.
            if(!string.IsNullOrEmpty( pParam.Nombre))
            StrSql.Where(new TField("A", "des_clase"), OperadoresFiltros.Como, new TConjunto(pParam.Nombre));
            StrSql.OrdenBy(new TField("A", "des_clase"), TipoOrden.Ascendente);



            // RowCount is not checked: zero rows simply leave the list empty. No try/catch
            // surrounds the mapping, so a null id_clase or id_empresa throws to the caller.
            if (StrSql.Open())
            {
                foreach (DataRow item in StrSql.Data.Rows)
                {
                    this.ColsList.Add(Record_Col(item));
                }
            }
            else
            {
                Metodos.Save_Msg(this, StrSql.MSG_Error, "Lista_Web");
                this.MsgError = StrSql.MSG_Error;
            }
           

            return ColsList;
        }

        /// <summary>
        /// Filters on id_clase alone, taken from pParam.Id, so rows of every company with that Id
        /// are returned and pParam.Empresa is ignored. On no rows, ColsList keeps its previous
        /// contents and only MsgError is set.
        /// </summary>
        public bool Listar(ParamFilter pParam)
        {
            try
            {
                TQuery StrSql = new TQuery(this._Transaccion.Conexion);
                StrSql.Selected(new TField("A", "id_clase"));
                StrSql.Selected(new TField("A", "id_empresa"));
                StrSql.Selected(new TField("A", "des_clase"));


                StrSql.From(new TFrom("AF_Clases", "A", true));

                StrSql.Where(new TField("A", "id_clase"), OperadoresFiltros.Igual, new TValue (pParam.Id));


                StrSql.OrdenBy("A", "id_clase", TipoOrden.Ascendente);

                if (StrSql.Open())
                {
                    if (StrSql.RowCount > 0)
                    {
                        // Clear comes before the Add because Record_Load_List reads
                        // _Data.Tables[0].
                        this._Eof = false; this.Clear();
                        this._Data.Tables.Add(StrSql.Data);
                        Record_Load_List();
                        return true;
                    }
                    else
                    {
                        this.MsgError = "No hay datos por mostrar";
                        return false;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, StrSql.MSG_Error, "Listar");
                    this.MsgError = StrSql.MSG_Error;
                    return false;
                }
            }
            catch (Exception error)
            {
                Metodos.Save_Msg(this, error.Message, "Listar");
                this.MsgError = error.Message;
                return false;
            }
        }

        void Record_Load_List()
        {
            ColsList = new List<TREG_Clase>();
            foreach (DataRow item in _Data.Tables[0].Rows)
            {
                ColsList.Add(Record_Col(item));
            }
        }

        void Record_Load()
        {
            this.Cols = Record_Col(_Data.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Field&lt;int&gt; throws on a database null, so id_clase and id_empresa must be non-null,
        /// while a null des_clase is stored as null. Missing columns get no defaults here, so every
        /// query that feeds this method must select all three.
        /// </summary>
        TREG_Clase Record_Col(DataRow pItem)
        {
            // After a list load, Cols therefore equals the last entry of ColsList.
            Cols = new TREG_Clase();

            Cols.id_clase = pItem.Field<int>("id_clase");
            Cols.id_empresa = pItem.Field<int>("id_empresa");
            Cols.des_clase = pItem.Field<String>("des_clase");
           
            return Cols;
        }

        /// <summary>
        /// Needs Cols.id_empresa and Cols.id_clase set first. On success Cols is replaced by the
        /// stored row; on no rows or an error it keeps the caller's values and false is returned.
        /// </summary>
        public bool ListKey()
        {
            try
            {
                TQuery StrSql = new TQuery(this._Transaccion.Conexion);
                StrSql.Selected(new TField("A", "id_clase"));
                StrSql.Selected(new TField("A", "id_empresa"));
                StrSql.Selected(new TField("A", "des_clase"));

                StrSql.From(new TFrom("AF_Clases", "A", true));
                StrSql.Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TValue(Cols.id_empresa));
                StrSql.Where(new TField("A", "id_clase"), OperadoresFiltros.Igual, new TValue(Cols.id_clase));


                if (StrSql.Open())
                {
                    if (StrSql.RowCount > 0)
                    {
                        this._Eof = false; this.Clear();
                        this._Data.Tables.Add(StrSql.Data);
                        Record_Load();
                        return true;
                    }
                    else
                    {
                        // An empty result counts as a failure with its own message, separate from
                        // a query error.
                        Metodos.Save_Msg(this, "No se encontró el registro", "ListKey");
                        this.MsgError = "No se encontró el registro";
                        return false;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, StrSql.MSG_Error, "ListKey");
                    this.MsgError = StrSql.MSG_Error;
                    return false;
                }
            }
            catch (Exception error)
            {
                Metodos.Save_Msg(this, error.Message, "ListKey");
                this.MsgError = error.Message;
                return false;
            }
        }
        #endregion

    }
}
