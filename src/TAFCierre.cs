/*
 * Reads and writes rows of the AF_Cierre table, which are addressed by Empresa, Ano and Mes, using
 * the query builders on the inherited transaction's connection. The keyed operations take their
 * key from Cols, so callers fill Cols first. ListKey and ObtenerUltimaFechaCierre load one row
 * back into Cols, and Listar loads every matching row into ColsList. Query results go into the
 * inherited _Data set, and the Record_ helpers turn its first table into TRegAFCierre objects.
 * Every public method catches exceptions and reports failure by returning false or -1, with the
 * reason left in MsgError and usually also passed to Metodos.Save_Msg.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;

namespace WELVAVEX.ActivosFijos
{
    public class TAFCierre : TManagerTable
    {
        #region Parametros
        /// <summary>
        /// Holds the key and values for Modificar, Eliminar, ListKey and Guardar, and receives the
        /// row loaded by ListKey or ObtenerUltimaFechaCierre; Record_Col also replaces it for each
        /// row it maps.
        /// </summary>
        public TRegAFCierre Cols { get; set; }

        /// <summary>
        /// Filled by Listar through Record_Load_List; each successful load puts a fresh list here.
        /// </summary>
        public List<TRegAFCierre> ColsList { get; set; }

        #endregion

        #region Metodos

        /// <summary>
        /// Starts with an empty record, an empty list and no error text, so callers can read these
        /// before running any query.
        /// </summary>
        public TAFCierre(Acceso_Generico pConexion)
            : base(pConexion)
        {
            this.Cols = new TRegAFCierre();
            this.ColsList = new List<TRegAFCierre>();
            this.MsgError = "";
        }

        public bool Modificar()
        {
            try
            {
                Boolean Result = true;
                TUpdate StrSql = new TUpdate(this._Transaccion.Conexion);
                StrSql.Table = "AF_Cierre";
				StrSql.SetValue("Usuario",new TValue(Cols.Usuario));
				StrSql.SetValue("Usuario_Modifica",new TValue(Cols.Usuario_Modifica));
                // Usuario_Fecha_Actualiza takes a TGetDate expression instead of a value from
                // Cols, so whatever Cols holds for that field is not written.
                StrSql.SetValue("Usuario_Fecha_Actualiza", new TGetDate());

				// Only the row matching Empresa, Ano and Mes from Cols is changed, and the key
				// columns themselves are never updated, so changing a record's period takes an
				// Eliminar followed by a Guardar.
				StrSql.Where(new TField("Empresa"), OperadoresFiltros.Igual,new TValue(Cols.Empresa));
				StrSql.Where(new TField("Ano"), OperadoresFiltros.Igual,new TValue(Cols.Ano));
				StrSql.Where(new TField("Mes"), OperadoresFiltros.Igual,new TValue(Cols.Mes));
                

                // Result reflects only whether the statement ran; the code does not check how many
                // rows it touched.
                if (!StrSql.Execute())
                {
                    // Both failure paths log through Save_Msg under the method name and copy the
                    // text into MsgError for the caller.
                    Metodos.Save_Msg(this, StrSql.MSG_Error, "Modificar");
                    this.MsgError = StrSql.MSG_Error;
                    Result = false;
                }

                return Result;
            }
            catch (Exception error)
            {
                Metodos.Save_Msg(this, error.Message, "Modificar");
                this.MsgError = error.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the row whose Empresa, Ano and Mes equal those in Cols; as in Modificar, true
        /// means only that Execute succeeded.
        /// </summary>
        public bool Eliminar()
        {
            try
            {
                Boolean result = true;

                TDelete StrSql = new TDelete(this._Transaccion.Conexion);
                StrSql.Table = "AF_Cierre";

                StrSql.Where(new TField("Empresa"), OperadoresFiltros.Igual,new TValue(Cols.Empresa));
                StrSql.Where(new TField("Ano"), OperadoresFiltros.Igual,new TValue(Cols.Ano));
                StrSql.Where(new TField("Mes"), OperadoresFiltros.Igual,new TValue(Cols.Mes));

                if (!StrSql.Execute())
                {
                    Metodos.Save_Msg(this, StrSql.MSG_Error, "Eliminar");
                    this.MsgError = StrSql.MSG_Error;
                    result = false;
                }

                return result;
            }
            catch (Exception error)
            {
                Metodos.Save_Msg(this, error.Message, "Eliminar");
                this.MsgError = error.Message;
                return false;
            }
        }

        /// <summary>
        /// Reloads one row by the key already in Cols. On success Cols is replaced by the stored
        /// row, including the Usuario_Fecha_Actualiza the database holds. On no rows or a failed
        /// query, Cols is left as it was and false is returned.
        /// </summary>
        public bool ListKey()
        {
            try
            {
                TQuery StrSql = new TQuery(this._Transaccion.Conexion);
				StrSql.Selected(new TField("A","Empresa"));
				StrSql.Selected(new TField("A","Ano"));
				StrSql.Selected(new TField("A","Mes"));
				StrSql.Selected(new TField("A","Usuario"));
				StrSql.Selected(new TField("A","Usuario_Modifica"));
				StrSql.Selected(new TField("A","Usuario_Fecha_Actualiza"));
                

                StrSql.From(new TFrom("AF_Cierre","A",true));

				StrSql.Where(new TField("A","Empresa"), OperadoresFiltros.Igual,new TValue(Cols.Empresa));
				StrSql.Where(new TField("A","Ano"), OperadoresFiltros.Igual,new TValue(Cols.Ano));
				StrSql.Where(new TField("A","Mes"), OperadoresFiltros.Igual,new TValue(Cols.Mes));
                
                

                if (StrSql.Open())
                {
                    if (StrSql.RowCount > 0)
                    {
                        // Clear runs before the new table is added, and Record_Load reads
                        // _Data.Tables[0], so this order decides which table gets mapped.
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

        /// <summary>
        /// Inserts one row with the key and users from Cols and a TGetDate timestamp; a duplicate
        /// key or any other database error comes back as false with MsgError set.
        /// </summary>
        public bool Guardar()
        {
            try
            {
                Boolean Result = true;
                TInsert StrSql = new TInsert(this._Transaccion.Conexion);
                StrSql.Table = "AF_Cierre";

				StrSql.Into("Empresa",new TValue(Cols.Empresa));
				StrSql.Into("Ano",new TValue(Cols.Ano));
				StrSql.Into("Mes",new TValue(Cols.Mes));
				StrSql.Into("Usuario",new TValue(Cols.Usuario));
				StrSql.Into("Usuario_Modifica",new TValue(Cols.Usuario_Modifica));
				StrSql.Into("Usuario_Fecha_Actualiza",new TGetDate());


                if (!StrSql.Execute())
                {
                    Metodos.Save_Msg(this, StrSql.MSG_Error, "Guardar");
                    this.MsgError = StrSql.MSG_Error;
                    Result = false;
                }
                return Result;
            }
            catch (Exception error)
            {
                Metodos.Save_Msg(this, error.Message, "Guardar");
                this.MsgError = error.Message;
                return false;
            }
        }

        /// <summary>
        /// Each numeric filter is added only when it is above zero, and Usuario only when it is
        /// neither null nor empty. So a pParam with Empresa 3 and everything else 0 or empty
        /// returns every row of company 3, and one with no filters set returns the whole table.
        /// </summary>
        public bool Listar (ParamFilter pParam)
        {
            try
            {
                TQuery StrSql = new TQuery(this._Transaccion.Conexion);
				StrSql.Selected(new TField("A","Empresa"));
				StrSql.Selected(new TField("A","Ano"));
				StrSql.Selected(new TField("A","Mes"));
				StrSql.Selected(new TField("A","Usuario"));
				StrSql.Selected(new TField("A","Usuario_Modifica"));
				StrSql.Selected(new TField("A","Usuario_Fecha_Actualiza"));

                StrSql.From(new TFrom("AF_Cierre", "A", true));

                if (pParam.Empresa > 0)
                {
                    StrSql.Where(new TField("A","Empresa"), OperadoresFiltros.Igual, new TValue (pParam.Empresa));
                }

                if (pParam.Anno > 0)
                {
                    StrSql.Where(new TField("A", "Ano"), OperadoresFiltros.Igual, new TValue(pParam.Anno));
                }

                if (pParam.Mes > 0)
                {
                    StrSql.Where(new TField("A", "Mes"), OperadoresFiltros.Igual, new TValue(pParam.Mes));
                }


                // Both comparisons are evaluated; with a null Usuario the first is false, so no
                // filter is added.
                if (pParam.Usuario != null & pParam.Usuario != "")
                {
                    StrSql.Where(new TField("A", "Usuario"), OperadoresFiltros.Igual, new TValue(pParam.Usuario));
                }

                if (StrSql.Open())
                {
                    if (StrSql.RowCount > 0)
                    {
                        this._Eof = false; this.Clear();
                        this._Data.Tables.Add(StrSql.Data);
                        Record_Load_List();
                        return true;
                    }
                    else
                    {
                        // Unlike ListKey, an empty result is not passed to Save_Msg; only MsgError
                        // is set, and ColsList keeps its previous contents because
                        // Record_Load_List is not reached.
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

        /// <summary>
        /// Finds the latest period for Cols.Empresa: rows are sorted by Ano and then Mes, both
        /// descending, and only the first is kept, so rows for 2023/12 and 2024/1 yield 2024/1.
        /// </summary>
        public bool ObtenerUltimaFechaCierre()
        {
            try
            {
                TQuery StrSql = new TQuery(this._Transaccion.Conexion);

                StrSql.Top = 1;

                // Ano and Mes are cast to numbers and combined with the literal 01 into one text
                // column aliased fecha; this is the only query here that returns that column, and
                // Record_Col passes it to DateTime.Parse.
                StrSql.Selected(new TConcat(
                    new TConcat(
                    new TCast(new TField("A", "Ano"),TypeField.Number),
                    new TCast(new TField("A","Mes"),TypeField.Number),"/"),
                    new TValue("01"), "fecha", "/"));

                StrSql.From(new TFrom("af_Cierre", "A", true));

                StrSql.Where(new TField("A", "Empresa"), OperadoresFiltros.Igual, new TValue(Cols.Empresa));

                StrSql.OrdenBy("A", "Ano", TipoOrden.Descendente);
                StrSql.OrdenBy("A", "Mes", TipoOrden.Descendente);


                if (StrSql.Open())
                {
                    if (StrSql.RowCount > 0)
                    {
                        this._Eof = false; this.Clear();
                        this._Data.Tables.Add(StrSql.Data);
                        // Only fecha is selected, so the new Cols keeps Empresa, Ano, Mes and the
                        // user fields at their defaults; Cols.Empresa must be set again before
                        // another keyed call.
                        Record_Load();
                        return true;
                    }
                    else
                    {
                        Metodos.Save_Msg(this, "No se encontró el registro", "ObtenerUltimaFechaCierre");
                        this.MsgError = "No se encontró el registro";
                        return false;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, StrSql.MSG_Error, "ObtenerUltimaFechaCierre");
                    this.MsgError = StrSql.MSG_Error;
                    return false;
                }
            }
            catch (Exception error)
            {
                Metodos.Save_Msg(this, error.Message, "ObtenerUltimaFechaCierre");
                this.MsgError = error.Message;
                return false;
            }
        }

        #endregion

        #region MetodosPrivados


        /// <summary>
        /// Loads one record per row into a new ColsList, so calling Listar again replaces the
        /// results.
        /// </summary>
        void Record_Load_List()
        {
            ColsList = new List<TRegAFCierre>();
            foreach (DataRow item in _Data.Tables[0].Rows)
            {
                ColsList.Add(Record_Col(item));
            }
        }

        /// <summary>
        /// Maps only the first row of the first table; every caller checks RowCount first, since an
        /// empty table would throw here.
        /// </summary>
        void Record_Load()
        {
            this.Cols = Record_Col(_Data.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Builds a record from a row and gives each column the row lacks a default: 0 for numbers,
        /// empty text for users, and 1 January 1900 for dates. It also assigns the new record to
        /// Cols, so after Record_Load_List, Cols is the same object as the last list entry.
        /// </summary>
        TRegAFCierre Record_Col(DataRow pItem)
        {
            Cols = new TRegAFCierre();
            

            Cols.Empresa = pItem.Table.Columns.Contains("Empresa") ? pItem.Field<int>("Empresa") : 0;
            Cols.Ano = pItem.Table.Columns.Contains("Ano") ? pItem.Field<int>("Ano") : 0;
            Cols.Mes = pItem.Table.Columns.Contains("Mes") ? pItem.Field<int>("Mes") : 0;
            Cols.Usuario = pItem.Table.Columns.Contains("Usuario") ? pItem.Field<string>("Usuario") : "";
            Cols.Usuario_Modifica = pItem.Table.Columns.Contains("Usuario_Modifica") ? pItem.Field<string>("Usuario_Modifica") : "";
            Cols.Usuario_Fecha_Actualiza = pItem.Table.Columns.Contains("Usuario_Fecha_Actualiza") ? pItem.Field<System.DateTime>("Usuario_Fecha_Actualiza") : new DateTime(1900, 1, 1);
            // DateTime.Parse reads the text with the current culture's rules; text it cannot read
            // throws, and the calling method's catch turns that into false.
            Cols.Fecha = pItem.Table.Columns.Contains("Fecha") ? DateTime.Parse(pItem.Field<String>("Fecha")) : new DateTime(1900, 1, 1);
            

            return Cols;
        }

        /// <summary>
        /// Runs PL_Consecutivo and returns the first column of its first row, or -1 on failure. The
        /// result table is also added to _Data, after any table already loaded, in place of the
        /// one an earlier call added.
        /// </summary>
        public int Next_Identity()
        {
            try
            {
                int Result = -1;
                TStoreProcedure StrSql = new TStoreProcedure(this._Transaccion.Conexion);
                StrSql.ResultData = true;
                StrSql.SpName = "PL_Consecutivo";

                if (StrSql.Execute())
                {
                    StrSql.Data.TableName = "Consecutivo";
                    // The old Consecutivo table is removed first because DataTableCollection.Add
                    // rejects a second table with the same name.
                    if (this._Data.Tables.Contains("Consecutivo"))
                        this._Data.Tables.Remove("Consecutivo");
                    this._Data.Tables.Add(StrSql.Data);
                    // Reads column 0 of row 0 as int; if the procedure returns no rows this
                    // throws, and the catch returns -1.
                    Result = StrSql.Data.Rows[0].Field<int>(0);
                }
                else
                {
                    // This failure path sets MsgError but does not call Save_Msg, unlike the catch
                    // below.
                    this.MsgError = StrSql.MSG_Error;
                    Result = -1;
                }

                return Result;

            }
            catch (Exception error)
            {
                Metodos.Save_Msg(this, error.Message, "Next_Identity");
                this.MsgError = error.Message;
                return -1;
            }
        }

        #endregion
    }
}
