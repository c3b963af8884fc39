/*
 * Provides create, read, update and delete operations for fixed-asset rows in table AF_Activos,
 * built through the TInsert, TQuery, TUpdate and TDelete builders on the base class's transaction
 * connection. Write and single-record operations take their input from the shared Cols record.
 * Reads copy the query result into the base class's _Data buffer and then map rows into Cols or
 * ColsList through Record_Col. Every read uses Descripciones to join five lookup tables. Every
 * public method returns false on failure instead of throwing, and leaves the reason in MsgError.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;
using System;
using System.Collections.Generic;
using System.Data;
using WELVAVEX.AccesoDatos;
using System.Linq;

namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// Wraps one asset table on top of TManagerTable, which supplies _Transaccion, _Data, _Eof,
    /// Clear and MsgError. A caller fills Cols and then calls one of the public methods, checking
    /// its bool result and, on false, reading MsgError.
    /// </summary>
    public class TActivosFijo : TManagerTable
    {
        /// <summary>
        /// Holds the current record. Guardar, Modificar, Eliminar, ListKey and ListKey_String read
        /// their input from it, and ListKey and ListKey_String replace it with the row they load.
        /// Listar also changes it, because Record_Col assigns each row it maps to Cols.
        /// </summary>
        public TREG_ActivosFijos Cols { get; set; }
        /// <summary>
        /// Filled by Listar, which starts it anew on each call.
        /// </summary>
        public List<TREG_ActivosFijos> ColsList { get; set; }


        #region Constructor
        /// <summary>
        /// Starts with an empty record and an empty list, so Cols and ColsList are non-null before
        /// any query runs.
        /// </summary>
        public TActivosFijo(Acceso_Generico pConexion):base(pConexion)
        {
            Cols = new TREG_ActivosFijos();
            ColsList = new List<TREG_ActivosFijos>();
            // An empty MsgError means no operation has failed yet. Each failing method overwrites
            // it, and a later success does not reset it.
            MsgError = "";
        }

        #endregion

        #region Guardar
        /// <summary>
        /// Inserts Cols as a new AF_Activos row and returns true only when the insert executes.
        /// Failures from Execute and exceptions both end in false, with the text logged through
        /// Metodos.Save_Msg and copied to MsgError.
        /// </summary>
        public bool Guardar()
        {
            try
            {
                bool Result = true;

                // Result starts true and only the failed-Execute branch clears it, so no other
                // path can make an insert that ran report failure.
                TInsert I = new TInsert(_Transaccion.Conexion);
                I.Table = "AF_Activos";
                // Num_Activo is written from Cols like every other column, so the caller must set
                // the asset number before saving; this method does not generate one.
                I.Into("Num_Activo", new TValue(Cols.Num_Activo));
                I.Into("Num_Anterior", new TValue(Cols.Num_Anterior));
                I.Into("id_empresa", new TValue(Cols.id_empresa));
                I.Into("id_clase", new TValue(Cols.id_clase));
                I.Into("id_tipo", new TValue(Cols.id_tipo));
                I.Into("id_sub_tipo", new TValue(Cols.id_sub_tipo));
                I.Into("Descripcion", new TValue(Cols.Descripcion));
                I.Into("id_departamento", new TValue(Cols.id_departamento));
                I.Into("Deprecia", new TValue(Cols.Deprecia));
                I.Into("Tipo_Deprecia", new TValue(Cols.Tipo_Deprecia));
                I.Into("Tiempo_Deprecia", new TValue(Cols.Tiempo_Deprecia));
                I.Into("Tiempo_Restante", new TValue(Cols.Tiempo_Restante));
                I.Into("Valor_Rescate", new TValue(Cols.Valor_Rescate));
                I.Into("Marca", new TValue(Cols.Marca));
                I.Into("Modelo", new TValue(Cols.Modelo));
                I.Into("Serie", new TValue(Cols.Serie));
                I.Into("icono", new TValue(Cols.icono));
                I.Into("Num_Factura", new TValue(Cols.Num_Factura));
                I.Into("tipo_pago", new TValue(Cols.tipo_pago));
                // All six date columns here take a TGetDate value instead of the matching Cols
                // property, so dates the caller puts on Cols are not stored by an insert.
                // Modificar is the only method here that writes them from Cols.
                I.Into("fecha_compra", new TGetDate());
                I.Into("Fecha_Venc_Pago", new TGetDate());
                I.Into("fecha_ini_dep", new TGetDate());
                I.Into("fecha_ult_dep", new TGetDate());
                I.Into("fecha_ult_reva", new TGetDate());
                I.Into("Fecha_Vent_Liq", new TGetDate());
                I.Into("moneda", new TValue(Cols.moneda));
                // val_compra_moneda is always inserted as the literal 0, whatever
                // Cols.val_compra_moneda holds.
                I.Into("val_compra_moneda", new TValue(0));
                I.Into("valor_compra", new TValue(Cols.valor_compra));
                I.Into("valor_actual", new TValue(Cols.valor_actual));
                I.Into("Valor_Vent_Liq", new TValue(Cols.Valor_Vent_Liq));
                I.Into("Dep_Acumulada", new TValue(Cols.Dep_Acumulada));
                I.Into("Dep_Mensual", new TValue(Cols.Dep_Mensual));
                I.Into("estado", new TValue(Cols.estado));
                I.Into("observacion", new TValue(Cols.observacion));
                I.Into("id_prov_ctaBanc", new TValue(Cols.id_prov_ctaBanc));
                I.Into("proveedor", new TValue(Cols.proveedor));
                I.Into("responsable", new TValue(Cols.responsable));
                I.Into("Responsable_ant", new TValue(Cols.Responsable_ant));
                I.Into("Enviado_Interfaz", new TValue(Cols.Enviado_Interfaz));
                I.Into("Quien_Creo", new TValue(Cols.Quien_Creo));
                // Fecha_Creo, Fecha_Modifico, FechaCierre and Usuario_Fecha_Actualiza likewise
                // come from TGetDate, while the user columns beside them come from Cols.
                I.Into("Fecha_Creo", new TGetDate());
                I.Into("Quien_Modifico", new TValue(Cols.Quien_Modifico));
                I.Into("Fecha_Modifico", new TGetDate());
                I.Into("FechaCierre", new TGetDate());
                I.Into("AsientoConta", new TValue(Cols.AsientoConta));
                I.Into("Usuario_Modifica", new TValue(Cols.Usuario_Modifica));
                I.Into("Usuario_Fecha_Actualiza", new TGetDate());
                I.Into("Orden_id", new TValue(Cols.Orden_id));
                I.Into("Contrato_id", new TValue(Cols.Contrato_id));
                // When Execute reports failure, the builder's MSG_Error is both logged under the
                // name "Guardar" and copied to MsgError before false is returned.
                if (!I.Execute())
                {
                    Metodos.Save_Msg(this, I.MSG_Error, "Guardar");
                    MsgError = I.MSG_Error;
                    Result = false;
                }
                return Result;
            }
            catch (Exception ex)
            {
                // Exceptions thrown while building or running the insert are turned into a false
                // result with the same logging, so callers never see an exception from this
                // method.
                Metodos.Save_Msg(this, ex.Message, "Guardar");
                MsgError = ex.Message;
                return false;
            }

        }
        #endregion
        #region Listar
        /// <summary>
        /// Loads every asset matching the optional filters in pParam into ColsList, ordered by
        /// description. It returns true when at least one row came back. It returns false on no
        /// rows, a failed query or an exception. pParam must be non-null, since its properties are
        /// read without a check.
        /// </summary>
        public bool Listar(ParamFilter pParam)
        {
            try
            {
                TQuery Q = new TQuery(_Transaccion.Conexion);
                // These columns must match the names Record_Col reads; a column dropped here makes
                // Field throw for that name when the rows are mapped.
                Q.Selected(new TField("A", "Num_Activo"));
                Q.Selected(new TField("A", "Num_Anterior"));
                Q.Selected(new TField("A", "id_empresa"));
                Q.Selected(new TField("A", "id_clase"));
                Q.Selected(new TField("A", "id_tipo"));
                Q.Selected(new TField("A", "id_sub_tipo"));
                Q.Selected(new TField("A", "Descripcion"));
                Q.Selected(new TField("A", "id_departamento"));
                Q.Selected(new TField("A", "Deprecia"));
                Q.Selected(new TField("A", "Tipo_Deprecia"));
                Q.Selected(new TField("A", "Tiempo_Deprecia"));
                Q.Selected(new TField("A", "Tiempo_Restante"));
                Q.Selected(new TField("A", "Valor_Rescate"));
                Q.Selected(new TField("A", "Marca"));
                Q.Selected(new TField("A", "Modelo"));
                Q.Selected(new TField("A", "Serie"));
                Q.Selected(new TField("A", "icono"));
                Q.Selected(new TField("A", "Num_Factura"));
                Q.Selected(new TField("A", "tipo_pago"));
                Q.Selected(new TField("A", "fecha_compra"));
                Q.Selected(new TField("A", "Fecha_Venc_Pago"));
                Q.Selected(new TField("A", "fecha_ini_dep"));
                Q.Selected(new TField("A", "fecha_ult_dep"));
                Q.Selected(new TField("A", "fecha_ult_reva"));
                Q.Selected(new TField("A", "Fecha_Vent_Liq"));
                Q.Selected(new TField("A", "moneda"));
                Q.Selected(new TField("A", "val_compra_moneda"));
                Q.Selected(new TField("A", "valor_compra"));
                Q.Selected(new TField("A", "valor_actual"));
                Q.Selected(new TField("A", "Valor_Vent_Liq"));
                Q.Selected(new TField("A", "Dep_Acumulada"));
                Q.Selected(new TField("A", "Dep_Mensual"));
                Q.Selected(new TField("A", "estado"));
                Q.Selected(new TField("A", "observacion"));
                Q.Selected(new TField("A", "id_prov_ctaBanc"));
                Q.Selected(new TField("A", "proveedor"));
                Q.Selected(new TField("A", "responsable"));
                Q.Selected(new TField("A", "Responsable_ant"));
                Q.Selected(new TField("A", "Enviado_Interfaz"));
                Q.Selected(new TField("A", "Quien_Creo"));
                Q.Selected(new TField("A", "Fecha_Creo"));
                Q.Selected(new TField("A", "Quien_Modifico"));
                Q.Selected(new TField("A", "Fecha_Modifico"));
                Q.Selected(new TField("A", "FechaCierre"));
                Q.Selected(new TField("A", "AsientoConta"));
                Q.Selected(new TField("A", "Usuario_Modifica"));
                Q.Selected(new TField("A", "Usuario_Fecha_Actualiza"));
                Q.Selected(new TField("A", "Orden_id"));
                Q.Selected(new TField("A", "Contrato_id"));
                // Alias "A" names the asset table, and every selected field, filter, order and
                // join condition in this method and in Descripciones refers to it.
                Q.From(new TFrom("AF_Activos", "A", true));
                // Adds the five description columns and their left joins, which refer to alias A
                // registered just above.
                Descripciones(Q);
                // A null or empty Numero adds no condition, so with both filters empty the query
                // returns every asset. Numero is passed as a string to compare with Num_Activo.
                if (pParam.Numero != null && pParam.Numero != "")
                {
                    Q.Where(new TField("A", "Num_Activo"), OperadoresFiltros.Igual, new TValue(pParam.Numero));

                }

                if (pParam.Descripcion != null && pParam.Descripcion != "")
                {
                    // Descripcion is matched with Igual, so only an exact description selects a
                    // row; a partial text matches nothing.
                    Q.Where(new TField("A", "Descripcion"), OperadoresFiltros.Igual, new TValue(pParam.Descripcion));

                } 
                // Rows come back sorted ascending by Descripcion, and Record_Load_List keeps that
                // order in ColsList.
                Q.OrdenBy("A", "Descripcion", TipoOrden.Asc);
                if (Q.Open())
                {
                    // Only a non-empty result touches the buffer. With zero rows, _Data, _Eof and
                    // ColsList keep whatever an earlier call left there.
                    if(Q.RowCount > 0)
                    {
                        _Eof = false;
                        // Clears the base buffer before table 0 is replaced; Record_Load_List starts
                        // ColsList anew.
                        Clear();
                        // Q.Data becomes the buffer's table 0, which Record_Load_List then reads.
                        _Data.Tables.Add(Q.Data);
                        Record_Load_List();
                    }
                    else
                    {
                        // An empty result sets MsgError but, unlike the query-failure branch, does
                        // not call Save_Msg, so "no data" is not logged.
                        MsgError = "No hay datos por mostrar";
                        return false;
                    }
                    return true;
                }
                else
                {
                    // Open returning false means the query itself failed; its MSG_Error is logged
                    // under the name "Listar" and exposed through MsgError.
                    Metodos.Save_Msg(this, Q.MSG_Error, "Listar");
                    MsgError = Q.MSG_Error;
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Exceptions, including casts thrown by Record_Col while mapping rows, end here
                // and give false.
                Metodos.Save_Msg(this, ex.Message, "Listar");
                MsgError = ex.Message;
                return false;
            }
        }
        #endregion


        #region List_Listas
        /// <summary>
        /// Turns every row of table 0 into a record, in the query's order, into a new ColsList.
        /// </summary>
        private void Record_Load_List()
        {
            // Assigning a new list, rather than clearing the old one, means a list reference the
            // caller took earlier keeps its old items.
            ColsList = new List<TREG_ActivosFijos>();
            // Example: if the query returned three rows, ColsList ends with three records in row
            // order, and Cols is left equal to the third record because Record_Col assigns each
            // mapped row to Cols.
            foreach (DataRow Item in _Data.Tables[0].Rows)
            {
                ColsList.Add(Record_Col(Item));
            }
        }
        /// <summary>
        /// Maps only row 0 of table 0 into Cols, so if a key matches several rows, the rest are
        /// ignored. It must run after the buffer was filled, because with no table or no rows the
        /// index throws.
        /// </summary>
        private void Record_Load()
        {
            Cols = Record_Col(_Data.Tables[0].Rows[0]);
        }
        /// <summary>
        /// Builds a new record from one row, but it also assigns that record to Cols before
        /// returning it, so every call replaces the current record as a side effect.
        /// </summary>
        private TREG_ActivosFijos Record_Col(DataRow pItem)
        {
            Cols = new TREG_ActivosFijos();
            // Num_Activo is read as non-nullable Int32. Field<T> throws on DBNull for a
            // non-nullable value type, so a null in that column makes the whole load fail.
            Cols.Num_Activo = pItem.Field<Int32>("Num_Activo");
            Cols.Num_Anterior = pItem.Field<string>("Num_Anterior");
            Cols.id_empresa = pItem.Field<Int32?>("id_empresa");
            Cols.id_clase = pItem.Field<Int32?>("id_clase");
            Cols.id_tipo = pItem.Field<Int32?>("id_tipo");
            Cols.id_sub_tipo = pItem.Field<Int32?>("id_sub_tipo");
            Cols.Descripcion = pItem.Field<string>("Descripcion");
            Cols.id_departamento = pItem.Field<Int32?>("id_departamento");
            Cols.Deprecia = pItem.Field<bool?>("Deprecia");
            Cols.Tipo_Deprecia = pItem.Field<Int32?>("Tipo_Deprecia");
            Cols.Tiempo_Deprecia = pItem.Field<Int32?>("Tiempo_Deprecia");
            Cols.Tiempo_Restante = pItem.Field<Int32?>("Tiempo_Restante");
            // Valor_Rescate is read as non-nullable double, unlike the other money columns, so a
            // null rescue value also throws during mapping.
            Cols.Valor_Rescate = pItem.Field<double>("Valor_Rescate");
            Cols.Marca = pItem.Field<string>("Marca");
            Cols.Modelo = pItem.Field<string>("Modelo");
            Cols.Serie = pItem.Field<string>("Serie");
            Cols.icono = pItem.Field<Int32?>("icono");
            Cols.Num_Factura = pItem.Field<string>("Num_Factura");
            Cols.tipo_pago = pItem.Field<Int32?>("tipo_pago");
            Cols.fecha_compra = pItem.Field<DateTime?>("fecha_compra");
            Cols.Fecha_Venc_Pago = pItem.Field<DateTime?>("Fecha_Venc_Pago");
            Cols.fecha_ini_dep = pItem.Field<DateTime?>("fecha_ini_dep");
            Cols.fecha_ult_dep = pItem.Field<DateTime?>("fecha_ult_dep");
            Cols.fecha_ult_reva = pItem.Field<DateTime?>("fecha_ult_reva");
            Cols.Fecha_Vent_Liq = pItem.Field<DateTime?>("Fecha_Vent_Liq");
            Cols.moneda = pItem.Field<Int32?>("moneda");
            // The DataRow.Field cast is exact: the column's stored type must match the requested
            // type (for example a double for double?), otherwise an InvalidCastException is
            // thrown.
            Cols.val_compra_moneda = pItem.Field<double?>("val_compra_moneda");
            Cols.valor_compra = pItem.Field<double?>("valor_compra");
            Cols.valor_actual = pItem.Field<double?>("valor_actual");
            Cols.Valor_Vent_Liq = pItem.Field<double?>("Valor_Vent_Liq");
            Cols.Dep_Acumulada = pItem.Field<Double?>("Dep_Acumulada");
            Cols.Dep_Mensual = pItem.Field<double?>("Dep_Mensual");
            Cols.estado = pItem.Field<string>("estado");
            Cols.observacion = pItem.Field<string>("observacion");
            Cols.id_prov_ctaBanc = pItem.Field<Int32?>("id_prov_ctaBanc");
            Cols.proveedor = pItem.Field<string>("proveedor");
            Cols.responsable = pItem.Field<string>("responsable");
            Cols.Responsable_ant = pItem.Field<string>("Responsable_ant");
            // Enviado_Interfaz is read as non-nullable bool, so the row must hold a value there.
            Cols.Enviado_Interfaz = pItem.Field<bool>("Enviado_Interfaz");
            Cols.Quien_Creo = pItem.Field<string>("Quien_Creo");
            Cols.Fecha_Creo = pItem.Field<DateTime?>("Fecha_Creo");
            Cols.Quien_Modifico = pItem.Field<string>("Quien_Modifico");
            Cols.Fecha_Modifico = pItem.Field<DateTime?>("Fecha_Modifico");
            Cols.FechaCierre = pItem.Field<DateTime?>("FechaCierre");
            Cols.AsientoConta = pItem.Field<Int32?>("AsientoConta");
            Cols.Usuario_Modifica = pItem.Field<string>("Usuario_Modifica");
            Cols.Usuario_Fecha_Actualiza = pItem.Field<DateTime?>("Usuario_Fecha_Actualiza");
            Cols.Orden_id = pItem.Field<Int32?>("Orden_id");
            Cols.Contrato_id = pItem.Field<Int32?>("Contrato_id");
            // These five descriptions come from the aliased join columns that Descripciones adds.
            Cols.DepDescripcion = pItem.Field<string>("DepDescripcion");
            Cols.AreaDescripcion = pItem.Field<string>("AreaDescripcion");
            Cols.ClaseDescripcion = pItem.Field<string>("ClaseDescripcion");
            Cols.TipoDescripcion = pItem.Field<string>("TipoDescripcion");
            Cols.SubTipoDescripcion = pItem.Field<string>("SubTipoDescripcion");
            return Cols;
        }
        #endregion

        /// <summary>
        /// Adds the department, area, class, type and subtype descriptions that Record_Col reads,
        /// from left joins on the asset "A". The third TField argument is the alias the column gets
        /// in the result; Record_Col reads these descriptions by alias, so any rename must change
        /// both places.
        /// </summary>
        private void Descripciones(TQuery Q)
        {
            // Each description column is renamed by its third argument so the several Descripcion
            // columns from different tables do not clash in the result.
            Q.Selected(new TField("D", "Descripcion","DepDescripcion"));
            Q.Selected(new TField("C", "Descripcion","AreaDescripcion"));
            Q.Selected(new TField("E", "des_clase","ClaseDescripcion"));
            Q.Selected(new TField("T", "Des_Tipo", "TipoDescripcion"));
            Q.Selected(new TField("S", "des_subtipo", "SubTipoDescripcion"));
            // The area lookup joins on A.id_area, a column that none of the select lists in this
            // class return.
            TJoin JArea = new TJoin(TTipoJoin.Left, "PL_Areas", "C");
            JArea.Where(new TField("A", "id_area"), OperadoresFiltros.Igual, new TField("C", "Id"));
            // Departments are matched on both department id and company, so the same department id
            // under another company does not join.
            TJoin JDep = new TJoin(TTipoJoin.Left, "PL_Departamentos", "D");
            JDep.Where(new TField("A", "id_departamento"), OperadoresFiltros.Igual, new TField("D", "Id"));
            JDep.Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TField("D", "Empresa"));
            // Classes match on company and class id. Types match on company, class and type id.
            // Subtypes match on company, type and subtype id.
            TJoin JClase = new TJoin(TTipoJoin.Left, "AF_Clases", "E");
            JClase.Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TField("E", "id_empresa"));
            JClase.Where(new TField("A", "id_clase"), OperadoresFiltros.Igual, new TField("E", "id_clase"));
            TJoin JTipo = new TJoin(TTipoJoin.Left, "AF_Tipos", "T");
            JTipo.Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TField("T", "Id_Empresa"));
            JTipo.Where(new TField("A", "id_clase"), OperadoresFiltros.Igual, new TField("T", "Id_Clase"));
            JTipo.Where(new TField("A", "id_tipo"), OperadoresFiltros.Igual, new TField("T", "Id_Tipo"));
            TJoin JSubTipo = new TJoin(TTipoJoin.Left, "AF_Sub_Tipos", "S");
            JSubTipo.Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TField("S", "id_empresa"));
            JSubTipo.Where(new TField("A", "id_tipo"), OperadoresFiltros.Igual, new TField("S", "id_tipo"));
            JSubTipo.Where(new TField("A", "id_sub_tipo"), OperadoresFiltros.Igual, new TField("S", "id_sub_tipo"));

            // Left joins keep every asset row even when a lookup has no match, so filters and
            // counts in the callers depend only on AF_Activos.
            Q.From(JArea);
            Q.From(JDep);
            Q.From(JClase);
            Q.From(JTipo);
            Q.From(JSubTipo);
        }

        #region ListKey
        /// <summary>
        /// Loads the single asset whose Num_Activo equals Cols.Num_Activo into Cols. The caller
        /// must set Cols.Num_Activo first. It returns false with "No se encontró el registro" when
        /// nothing matches.
        /// </summary>
        public bool ListKey()
        {
            try
            {
                TQuery Q = new TQuery(_Transaccion.Conexion);
                Q.Selected(new TField("A", "Num_Activo"));
                Q.Selected(new TField("A", "Num_Anterior"));
                Q.Selected(new TField("A", "id_empresa"));
                Q.Selected(new TField("A", "id_clase"));
                Q.Selected(new TField("A", "id_tipo"));
                Q.Selected(new TField("A", "id_sub_tipo"));
                Q.Selected(new TField("A", "Descripcion"));
                Q.Selected(new TField("A", "id_departamento"));
                Q.Selected(new TField("A", "Deprecia"));
                Q.Selected(new TField("A", "Tipo_Deprecia"));
                Q.Selected(new TField("A", "Tiempo_Deprecia"));
                Q.Selected(new TField("A", "Tiempo_Restante"));
                Q.Selected(new TField("A", "Valor_Rescate"));
                Q.Selected(new TField("A", "Marca"));
                Q.Selected(new TField("A", "Modelo"));
                Q.Selected(new TField("A", "Serie"));
                Q.Selected(new TField("A", "icono"));
                Q.Selected(new TField("A", "Num_Factura"));
                Q.Selected(new TField("A", "tipo_pago"));
                Q.Selected(new TField("A", "fecha_compra"));
                Q.Selected(new TField("A", "Fecha_Venc_Pago"));
                Q.Selected(new TField("A", "fecha_ini_dep"));
                Q.Selected(new TField("A", "fecha_ult_dep"));
                Q.Selected(new TField("A", "fecha_ult_reva"));
                Q.Selected(new TField("A", "Fecha_Vent_Liq"));
                Q.Selected(new TField("A", "moneda"));
                Q.Selected(new TField("A", "val_compra_moneda"));
                Q.Selected(new TField("A", "valor_compra"));
                Q.Selected(new TField("A", "valor_actual"));
                Q.Selected(new TField("A", "Valor_Vent_Liq"));
                Q.Selected(new TField("A", "Dep_Acumulada"));
                Q.Selected(new TField("A", "Dep_Mensual"));
                Q.Selected(new TField("A", "estado"));
                Q.Selected(new TField("A", "observacion"));
                Q.Selected(new TField("A", "id_prov_ctaBanc"));
                Q.Selected(new TField("A", "proveedor"));
                Q.Selected(new TField("A", "responsable"));
                Q.Selected(new TField("A", "Responsable_ant"));
                Q.Selected(new TField("A", "Enviado_Interfaz"));
                Q.Selected(new TField("A", "Quien_Creo"));
                Q.Selected(new TField("A", "Fecha_Creo"));
                Q.Selected(new TField("A", "Quien_Modifico"));
                Q.Selected(new TField("A", "Fecha_Modifico"));
                Q.Selected(new TField("A", "FechaCierre"));
                Q.Selected(new TField("A", "AsientoConta"));
                Q.Selected(new TField("A", "Usuario_Modifica"));
                Q.Selected(new TField("A", "Usuario_Fecha_Actualiza"));
                Q.Selected(new TField("A", "Orden_id"));
                Q.Selected(new TField("A", "Contrato_id"));

                Q.From(new TFrom("AF_Activos", "A", true));
                // The key is read from Cols before the query opens. Record_Load later overwrites
                // Cols, so the input key is replaced by the loaded record.
                Q.Where(new TField("A", "Num_Activo"), OperadoresFiltros.Igual, new TValue(Cols.Num_Activo));
                Descripciones(Q);
                if (Q.Open())
                {
                    if (Q.RowCount > 0)
                    {
                        _Eof = false;
                        // As in Listar, the old buffer is cleared so the new result becomes table
                        // 0, which Record_Load reads.
                        Clear();
                        _Data.Tables.Add(Q.Data);
                        Record_Load();
                        return true;
                    }
                    else
                    {
                        // A missing record is both logged and put in MsgError, unlike the empty
                        // case in Listar.
                        Metodos.Save_Msg(this, "No se encontró el registro", "ListKey");
                        MsgError = "No se encontró el registro";
                        return false;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, Q.MSG_Error, "ListKey");
                    MsgError = Q.MSG_Error;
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
        #endregion

        #region ListKey_String
        /// <summary>
        /// Does the same as ListKey but looks the asset up by Num_Anterior, taken from Cols,
        /// instead of by Num_Activo. If several assets share that value, only the first returned
        /// row is kept.
        /// </summary>
        public bool ListKey_String()
        {
            try
            {
                TQuery Q = new TQuery(_Transaccion.Conexion);
                Q.Selected(new TField("A", "Num_Activo"));
                Q.Selected(new TField("A", "Num_Anterior"));
                Q.Selected(new TField("A", "id_empresa"));
                Q.Selected(new TField("A", "id_clase"));
                Q.Selected(new TField("A", "id_tipo"));
                Q.Selected(new TField("A", "id_sub_tipo"));
                Q.Selected(new TField("A", "Descripcion"));
                Q.Selected(new TField("A", "id_departamento"));
                Q.Selected(new TField("A", "Deprecia"));
                Q.Selected(new TField("A", "Tipo_Deprecia"));
                Q.Selected(new TField("A", "Tiempo_Deprecia"));
                Q.Selected(new TField("A", "Tiempo_Restante"));
                Q.Selected(new TField("A", "Valor_Rescate"));
                Q.Selected(new TField("A", "Marca"));
                Q.Selected(new TField("A", "Modelo"));
                Q.Selected(new TField("A", "Serie"));
                Q.Selected(new TField("A", "icono"));
                Q.Selected(new TField("A", "Num_Factura"));
                Q.Selected(new TField("A", "tipo_pago"));
                Q.Selected(new TField("A", "fecha_compra"));
                Q.Selected(new TField("A", "Fecha_Venc_Pago"));
                Q.Selected(new TField("A", "fecha_ini_dep"));
                Q.Selected(new TField("A", "fecha_ult_dep"));
                Q.Selected(new TField("A", "fecha_ult_reva"));
                Q.Selected(new TField("A", "Fecha_Vent_Liq"));
                Q.Selected(new TField("A", "moneda"));
                Q.Selected(new TField("A", "val_compra_moneda"));
                Q.Selected(new TField("A", "valor_compra"));
                Q.Selected(new TField("A", "valor_actual"));
                Q.Selected(new TField("A", "Valor_Vent_Liq"));
                Q.Selected(new TField("A", "Dep_Acumulada"));
                Q.Selected(new TField("A", "Dep_Mensual"));
                Q.Selected(new TField("A", "estado"));
                Q.Selected(new TField("A", "observacion"));
                Q.Selected(new TField("A", "id_prov_ctaBanc"));
                Q.Selected(new TField("A", "proveedor"));
                Q.Selected(new TField("A", "responsable"));
                Q.Selected(new TField("A", "Responsable_ant"));
                Q.Selected(new TField("A", "Enviado_Interfaz"));
                Q.Selected(new TField("A", "Quien_Creo"));
                Q.Selected(new TField("A", "Fecha_Creo"));
                Q.Selected(new TField("A", "Quien_Modifico"));
                Q.Selected(new TField("A", "Fecha_Modifico"));
                Q.Selected(new TField("A", "FechaCierre"));
                Q.Selected(new TField("A", "AsientoConta"));
                Q.Selected(new TField("A", "Usuario_Modifica"));
                Q.Selected(new TField("A", "Usuario_Fecha_Actualiza"));
                Q.Selected(new TField("A", "Orden_id"));
                Q.Selected(new TField("A", "Contrato_id"));

                Q.From(new TFrom("AF_Activos", "A", true));
                // An exact equality on Cols.Num_Anterior. With no Where order, which matching row
                // comes first is up to the database.
                Q.Where(new TField("A", "Num_Anterior"), OperadoresFiltros.Igual, new TValue(Cols.Num_Anterior));
                Descripciones(Q);
                if (Q.Open())
                {
                    if (Q.RowCount > 0)
                    {
                        _Eof = false;
                        Clear();
                        _Data.Tables.Add(Q.Data);
                        Record_Load();
                        return true;
                    }
                    else
                    {
                        // Messages from this method are logged under the name "ListKey", the same
                        // as ListKey, so log entries do not tell the two lookups apart.
                        Metodos.Save_Msg(this, "No se encontró el registro", "ListKey");
                        MsgError = "No se encontró el registro";
                        return false;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, Q.MSG_Error, "ListKey");
                    MsgError = Q.MSG_Error;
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
        #endregion

        #region Eliminar
        /// <summary>
        /// Deletes the AF_Activos row whose Num_Activo equals Cols.Num_Activo and returns true when
        /// Execute succeeds. A key that matches no row is not reported here as a failure, since
        /// only Execute's result is checked.
        /// </summary>
        public bool Eliminar()
        {
            try
            {
                bool Result = true;

                TDelete I = new TDelete(_Transaccion.Conexion);
                I.Table = "AF_Activos";
                // The field is given without an alias because a delete names only the single table
                // set just above.
                I.Where(new TField("Num_Activo"), OperadoresFiltros.Igual, new TValue(Cols.Num_Activo));
                if (!I.Execute())
                {
                    Metodos.Save_Msg(this, I.MSG_Error, "Eliminar");
                    MsgError = I.MSG_Error;
                    Result = false;
                }
                return Result;
            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, "Eliminar");
                MsgError = ex.Message;
                return false;
            }

        }
        #endregion
        #region Modificar
        /// <summary>
        /// Writes Cols over the stored row with the same Num_Activo, and also stamps
        /// Usuario_Fecha_Actualiza. It returns true when Execute succeeds; as in Eliminar, a key
        /// with no matching row is not reported as a failure.
        /// </summary>
        public bool Modificar()
        {
            try
            {
                bool Result = true;

                TUpdate I = new TUpdate(_Transaccion.Conexion);
                I.Table = "AF_Activos";
                // Num_Activo is set to the same value the Where clause filters on, so this method
                // cannot change an asset's number.
                I.SetValue("Num_Activo", new TValue(Cols.Num_Activo));
                I.SetValue("Num_Anterior", new TValue(Cols.Num_Anterior));
                I.SetValue("id_empresa", new TValue(Cols.id_empresa));
                I.SetValue("id_clase", new TValue(Cols.id_clase));
                I.SetValue("id_tipo", new TValue(Cols.id_tipo));
                I.SetValue("id_sub_tipo", new TValue(Cols.id_sub_tipo));
                I.SetValue("Descripcion", new TValue(Cols.Descripcion));
                I.SetValue("id_departamento", new TValue(Cols.id_departamento));
                I.SetValue("Deprecia", new TValue(Cols.Deprecia));
                I.SetValue("Tipo_Deprecia", new TValue(Cols.Tipo_Deprecia));
                // Tiempo_Deprecia, estado and the Quien_Creo, Fecha_Creo, Quien_Modifico,
                // Fecha_Modifico, FechaCierre, AsientoConta, Orden_id and Contrato_id columns are
                // not in this SET list, so an update leaves their stored values unchanged whatever
                // Cols holds.
                I.SetValue("Tiempo_Restante", new TValue(Cols.Tiempo_Restante));
                I.SetValue("Valor_Rescate", new TValue(Cols.Valor_Rescate));
                I.SetValue("Marca", new TValue(Cols.Marca));
                I.SetValue("Modelo", new TValue(Cols.Modelo));
                I.SetValue("Serie", new TValue(Cols.Serie));
                I.SetValue("icono", new TValue(Cols.icono));
                I.SetValue("Num_Factura", new TValue(Cols.Num_Factura));
                I.SetValue("tipo_pago", new TValue(Cols.tipo_pago));
                // Dates here come from Cols, unlike in Guardar. A null Cols date is passed through
                // as given, so a record loaded by ListKey and saved back keeps its stored dates.
                I.SetValue("fecha_compra", new TValue(Cols.fecha_compra));
                I.SetValue("Fecha_Venc_Pago", new TValue(Cols.Fecha_Venc_Pago));
                I.SetValue("fecha_ini_dep", new TValue(Cols.fecha_ini_dep));
                I.SetValue("fecha_ult_dep", new TValue(Cols.fecha_ult_dep));
                I.SetValue("fecha_ult_reva", new TValue(Cols.fecha_ult_reva));
                I.SetValue("Fecha_Vent_Liq", new TValue(Cols.Fecha_Vent_Liq));
                I.SetValue("moneda", new TValue(Cols.moneda));
                I.SetValue("val_compra_moneda", new TValue(Cols.val_compra_moneda));
                I.SetValue("valor_compra", new TValue(Cols.valor_compra));
                I.SetValue("valor_actual", new TValue(Cols.valor_actual));
                I.SetValue("Valor_Vent_Liq", new TValue(Cols.Valor_Vent_Liq));
                I.SetValue("Dep_Acumulada", new TValue(Cols.Dep_Acumulada));
                I.SetValue("Dep_Mensual", new TValue(Cols.Dep_Mensual));
                I.SetValue("observacion", new TValue(Cols.observacion));
                I.SetValue("id_prov_ctaBanc", new TValue(Cols.id_prov_ctaBanc));
                I.SetValue("proveedor", new TValue(Cols.proveedor));
                I.SetValue("responsable", new TValue(Cols.responsable));
                I.SetValue("Responsable_ant", new TValue(Cols.Responsable_ant));
                I.SetValue("Enviado_Interfaz", new TValue(Cols.Enviado_Interfaz));
                I.SetValue("Usuario_Modifica", new TValue(Cols.Usuario_Modifica));
                // Only the update timestamp comes from TGetDate; the user recorded with it comes
                // from Cols.Usuario_Modifica.
                I.SetValue("Usuario_Fecha_Actualiza", new TGetDate());
                // The filter is on Num_Activo alone, so the update touches every row that has that
                // number.
                I.Where(new TField("Num_Activo"), OperadoresFiltros.Igual, new TValue(Cols.Num_Activo));
                if (!I.Execute())
                {
                    Metodos.Save_Msg(this, I.MSG_Error, "Modificar");
                    MsgError = I.MSG_Error;
                    Result = false;
                }
                return Result;
            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, "Modificar");
                MsgError = ex.Message;
                return false;
            }

        }
        #endregion


    }
}
