/*
 * Reads and writes contracts in AF_Contratos, and the file links kept in AF_Activos_Imagenes, by
 * building statements with the TInsert, TUpdate, TDelete and TQuery builders on the shared
 * transaction connection. Guardar, Modificar and Eliminar take their values from Cols. Listar,
 * ListKey and Lista_Web run a contract query that gets its lookup joins from Nombres, and they map
 * rows through Record_Col, which also leaves the last mapped row in Cols. ListKey needs
 * Cols.Empresa and Cols.Contrato_id set first: it reloads Cols and then has Carga_Detalle fill the
 * contract's assets from AF_Activos. Every public method except Lista_Web catches exceptions, logs
 * them with Metodos.Save_Msg, stores the text in MsgError and reports failure through a false,
 * empty or null result.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// Data-access object for AF_Contratos. Cols holds the current contract and ColsList the
    /// contracts of the last list call. File links for contracts and assets share the
    /// AF_Activos_Imagenes table.
    /// </summary>
    public class TContrato : TManagerTable
    {
        /// <summary>
        /// The contract that Guardar, Modificar and Eliminar write from. ListKey reads its key from
        /// here and then replaces it with a freshly loaded object.
        /// </summary>
        public TREG_Contratos Cols { get; set; }
        /// <summary>
        /// The asset row last mapped by Record_ColDetalle. After a detail load it is the same
        /// object as the last item of ColsListDetalle.
        /// </summary>
        public TREG_Contratos_Detalle ColsDetalle { get; set; }
        /// <summary>
        /// Replaced as a whole by Listar, but only when rows are found, and by Lista_Web on every
        /// call.
        /// </summary>
        public List<TREG_Contratos> ColsList { get; set; }
        /// <summary>
        /// The assets of the contract loaded by ListKey. Carga_Detalle rebuilds it only when the
        /// contract has at least one asset.
        /// </summary>
        public List<TREG_Contratos_Detalle> ColsListDetalle { get; set; }


        /// <summary>
        /// Starts with an empty contract and empty lists, so callers can fill Cols before any
        /// query. ColsDetalle stays null until Carga_Detalle maps an asset row.
        /// </summary>
        public TContrato(Acceso_Generico pConexion) : base(pConexion)
        {
            Cols = new TREG_Contratos();
            ColsList = new List<TREG_Contratos>();
                        ColsListDetalle = new List<TREG_Contratos_Detalle>();
                        // No method below resets MsgError on success, so a message from an earlier
                        // failed or empty call can still be here after a later call succeeds.
                        MsgError = "";
        }

        /// <summary>
        /// Guardar un registro TREG_Contratos
        /// </summary>
        /// <returns>
        /// true si salio bien
        /// </returns>
       

        public bool Guardar()
        {
            try
            {
                bool Result = true;
                // Contrato_id is not in the column list because the database assigns it and it is
                // read back below. Every other column is sent from Cols as it stands, so Cols must
                // be fully filled before the call.
                TInsert Insert = new TInsert(_Transaccion.Conexion);
                Insert.Table = "AF_Contratos";

                Insert.Into("Empresa", new TValue(Cols.Empresa));
                Insert.Into("Numero_Contrato", new TValue(Cols.Numero_Contrato));
                Insert.Into("Tipo", new TValue(Cols.Tipo));
                Insert.Into("Estado_Contrato", new TValue(Cols.Estado_Contrato));
                Insert.Into("Fecha_contrato", new TValue(Cols.Fecha_contrato));
                Insert.Into("Fecha_vencimiento", new TValue(Cols.Fecha_vencimiento));
                Insert.Into("Monto_Contrato", new TValue(Cols.Monto_Contrato));
                Insert.Into("Valor_residual", new TValue(Cols.Valor_residual));
                Insert.Into("Observacion", new TValue(Cols.Observacion));
                Insert.Into("Descripcion", new TValue(Cols.Descripcion));
                Insert.Into("Ubicacion", new TValue(Cols.Ubicacion));
                Insert.Into("Usuario_crea", new TValue(Cols.Usuario_crea));
                Insert.Into("Usuario_modifica", new TValue(Cols.Usuario_modifica));
                Insert.Into("Responsable_empleado", new TValue(Cols.Responsable_empleado));
                Insert.Into("Arrendante_id", new TValue(Cols.Arrendante_ID));
                Insert.Into("Moneda", new TValue(Cols.Moneda));

                // A failed insert is logged and kept in MsgError, but execution still goes on to
                // the identity read, so Cols.Contrato_id is overwritten in both cases.
                if (!Insert.Execute())
                {
                    Metodos.Save_Msg(this, Insert.MSG_Error, "Guardar");
                    MsgError = Insert.MSG_Error;
                    Result = false;
                }
                // The identity the database gave this insert, read back in the same batch, so
                // another session's insert cannot take its place. It is 0 when the insert failed,
                // so callers should check the return value before using Contrato_id.
                Cols.Contrato_id = Insert.Identity;

                return Result;
            }
            catch (Exception Ex)
            {
                Metodos.Save_Msg(this, Ex.Message, "Guardar");
                MsgError = Ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Busqueda de registros acorde a los parametros
        /// </summary>
        /// <param name="pParam">
        /// Numero de contrato a buscar (opcional)
        /// </param>
        /// <returns>
        /// ColsList
        /// </returns>
        public bool Listar(ParamFilter pParam)
        {
            try
            {
                // Only the contract's own columns are selected here. Nombres adds Arrendante_id,
                // Moneda and the three name columns that Record_Col also reads, so a column added
                // to Record_Col must be selected in one of the two places.
                TQuery Query = new TQuery(_Transaccion.Conexion);

                Query.Selected(new TField("A", "Empresa"));
                Query.Selected(new TField("A", "Contrato_id"));
                Query.Selected(new TField("A", "Numero_Contrato"));
                Query.Selected(new TField("A", "Tipo"));
                Query.Selected(new TField("A", "Estado_Contrato"));
                Query.Selected(new TField("A", "Fecha_contrato"));
                Query.Selected(new TField("A", "Fecha_vencimiento"));
                Query.Selected(new TField("A", "Monto_Contrato"));
                Query.Selected(new TField("A", "Valor_residual"));
                Query.Selected(new TField("A", "Observacion"));
                Query.Selected(new TField("A", "Descripcion"));
                Query.Selected(new TField("A", "Ubicacion"));
                Query.Selected(new TField("A", "Usuario_crea"));
                Query.Selected(new TField("A", "Usuario_modifica"));
                Query.Selected(new TField("A", "Responsable_empleado"));

                Query.From(new TFrom("AF_Contratos", "A"));
                // Listar has no company filter, so its lookups are left joins: a FULL join would add
                // a row for every employee and supplier that has no contract.
                Nombres(Query, TTipoJoin.Left);

                // The number filter is added only when pParam.Numero is neither null nor empty;
                // otherwise every contract of every company is returned. Both sides of & are
                // evaluated, which does not throw, since comparing a null string with != is
                // allowed.
                if (pParam.Numero != null & pParam.Numero != "")
                {
                    Query.Where(
                         new TField("A", "Numero_Contrato"),
                         OperadoresFiltros.IgualQue,
                         new TValue(pParam.Numero));
                }
                // Ascending by Numero_Contrato, so this list follows the contract number, while
                // Lista_Web orders by Contrato_id.
                Query.OrdenBy("A", "Numero_Contrato", TipoOrden.Ascendente);

                if (Query.Open())
                {
                    // Zero rows counts as failure, with a message but no log entry. ColsList then
                    // keeps whatever the previous call left in it, because only Record_Load_List
                    // replaces it here.
                    if (Query.RowCount > 0)
                    {
                        _Eof = false;
                        // Record_Load_List reads _Data.Tables[0], so this query's table is
                        // expected to be the first table there once Clear() has run.
                        Clear();
                        _Data.Tables.Add(Query.Data);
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
                    Metodos.Save_Msg(this, Query.MSG_Error, "Listar");
                    MsgError = Query.MSG_Error;
                    return false;
                }
            }
            catch (Exception Ex)
            {
                Metodos.Save_Msg(this, Ex.Message, "Listar");
                MsgError = Ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Adds the lessor, currency and responsible columns that Record_Col reads, joined on the
        /// contract "A": employees and suppliers by pTipo, currencies by a left join.
        /// </summary>
        private void Nombres(TQuery Query, TTipoJoin pTipo)
        {
            // Employees are matched on both the company and the employee number, so an employee of
            // another company with the same number is not picked up.
            TJoin JEmpleados = new TJoin(pTipo, "Pl_empleados", "E");
            JEmpleados.Where(new TField("E", "empresa"), OperadoresFiltros.IgualQue,
           new TField("A", "empresa"));
            JEmpleados.Where(new TField("E", "empleado"), OperadoresFiltros.IgualQue,
           new TField("A", "Responsable_empleado"));

            // The currency join is always a left join, whatever pTipo is. It matches on ID alone,
            // with no company condition.
            TJoin JMonedas = new TJoin(TTipoJoin.Left, "Monedas", "M");
            JMonedas.Where(new TField("A", "Moneda"), OperadoresFiltros.IgualQue,
           new TField("M", "ID"));

            // The lessor is looked up in the supplier table by company and by A.Arrendante_id, and
            // it follows pTipo like the employee join.
            TJoin JProveedor = new TJoin(pTipo, "cxp_Proveedores", "P");
            JProveedor.Where(new TField("P", "Empresa"), OperadoresFiltros.IgualQue,
           new TField("A", "empresa"));
            JProveedor.Where(new TField("P", "ID"), OperadoresFiltros.IgualQue,
           new TField("A", "Arrendante_id"));

            // These two contract columns are selected here, not in the callers' own lists, so
            // every caller gets them by calling Nombres.
            Query.Selected(new TField("A", "Arrendante_id"));
            Query.Selected(new TField("A", "Moneda"));
            Query.Selected(new TField("P", "Nombre", "Arrendante_Nombre"));
            Query.Selected(new TField("M", "Nombre_Corto", "MonedaSimbolo"));
            // The responsible name is Nombre, Apellido1 and Apellido2, each trimmed, joined by
            // single spaces. For example "X  ", " Y" and "Z" become "X Y Z" under the alias
            // Responsable_Nombre.
            Query.Selected(
            new TConcat(
            new TConcat(new TTrim(new TField("E", "Nombre")), new TTrim(new TField("E", "Apellido1")), " "),
            new TTrim(new TField("E", "Apellido2")), "Responsable_Nombre", " "));

            // Every join condition refers to alias A, so Nombres must be called after the caller
            // has added the TFrom for AF_Contratos as "A".
            Query.From(JEmpleados);
            Query.From(JProveedor);
            Query.From(JMonedas);
        }

        /// <summary>
        /// Maps every row of Tables[0] into a new ColsList. Record_Col also overwrites Cols, so
        /// after the loop Cols holds the last row.
        /// </summary>
        private void Record_Load_List()
        {
            // A new list is built instead of clearing the old one, so a list a caller received
            // from an earlier call is left as it was.
            ColsList = new List<TREG_Contratos>();
            foreach (DataRow Item in _Data.Tables[0].Rows)
            {
                ColsList.Add(Record_Col(Item));
            }
        }
        /// <summary>
        /// Convierte a objeto la primera posicion de la lista
        /// </summary>
        private void Record_Load()
        {
            // Only the first row is used. If the joins return several rows for one key, the rest
            // are ignored.
            Cols = Record_Col(_Data.Tables[0].Rows[0]);
        }
        /// <summary>
        /// Builds a new contract from one row and also assigns it to Cols, so Cols and the returned
        /// object are the same instance. After a list load, editing Cols also edits the last item
        /// of ColsList. Field&lt;T&gt; throws on DBNull for value types, so a null Empresa,
        /// Contrato_id, date, amount, Responsable_empleado, Arrendante_id or Moneda makes the whole
        /// load fail. String columns, including names from unmatched joins, come back as null.
        /// </summary>
        private TREG_Contratos Record_Col(DataRow pItem)
        {
            Cols = new TREG_Contratos();
            Cols.Empresa = pItem.Field<int>("Empresa");
            Cols.Contrato_id = pItem.Field<int>("Contrato_id");
            Cols.Numero_Contrato = pItem.Field<string>("Numero_Contrato");
            Cols.Tipo = pItem.Field<string>("Tipo");
            Cols.Estado_Contrato = pItem.Field<string>("Estado_Contrato");
            Cols.Fecha_contrato = pItem.Field<DateTime>("Fecha_contrato");
            Cols.Fecha_vencimiento = pItem.Field<DateTime>("Fecha_vencimiento");
            Cols.Monto_Contrato = pItem.Field<decimal>("Monto_Contrato");
            Cols.Valor_residual = pItem.Field<decimal>("Valor_residual");
            Cols.Observacion = pItem.Field<string>("Observacion");
            Cols.Descripcion = pItem.Field<string>("Descripcion");
            Cols.Ubicacion = pItem.Field<string>("Ubicacion");
            Cols.Usuario_crea = pItem.Field<string>("Usuario_crea");
            Cols.Usuario_modifica = pItem.Field<string>("Usuario_modifica");
            Cols.Responsable_empleado = pItem.Field<int>("Responsable_empleado");
            Cols.Responsable_Nombre = pItem.Field<string>("Responsable_Nombre");
            Cols.Arrendante_ID = pItem.Field<int>("Arrendante_id");
            Cols.Arrendante_Nombre = pItem.Field<string>("Arrendante_Nombre");
            Cols.Moneda = pItem.Field<int>("Moneda");
            Cols.MonedaSimbolo = pItem.Field<string>("MonedaSimbolo");
            return Cols;
        }
        /// <summary>
        /// Maps one AF_Activos row into a new object that is also stored in ColsDetalle. As in
        /// Record_Col, a null in any int, double, bool or DateTime column throws, while null
        /// strings, such as descriptions from unmatched lookups, are kept as null.
        /// </summary>
        private TREG_Contratos_Detalle Record_ColDetalle(DataRow pItem)
        {
            ColsDetalle = new TREG_Contratos_Detalle();
            ColsDetalle.id_empresa = pItem.Field<int>("id_empresa");
            ColsDetalle.Num_Activo = pItem.Field<int>("Num_Activo");
            ColsDetalle.Detalle_id = pItem.Field<int>("Num_Activo");
            ColsDetalle.Descripcion = pItem.Field<string>("Descripcion");
            ColsDetalle.Num_Anterior = pItem.Field<string>("Num_Anterior");
            ColsDetalle.id_clase = pItem.Field<int>("id_clase");
            ColsDetalle.Descripcion_clase = pItem.Field<string>("Descripcion_clase");
            ColsDetalle.id_tipo = pItem.Field<int>("id_tipo");
            ColsDetalle.Descripcion_tipo = pItem.Field<string>("Descripcion_tipo");
            ColsDetalle.id_sub_tipo = pItem.Field<int>("id_sub_tipo");
            ColsDetalle.Descripcion_subtipo = pItem.Field<string>("Descripcion_subtipo");
            ColsDetalle.id_departamento = pItem.Field<int>("id_departamento");
            ColsDetalle.Descripcion_departamento = pItem.Field<string>("Descripcion_departamento");
            ColsDetalle.Tipo_Deprecia = pItem.Field<int>("Tipo_Deprecia");
            ColsDetalle.Tiempo_Deprecia = pItem.Field<int>("Tiempo_Deprecia");
            ColsDetalle.Tiempo_Restante = pItem.Field<int>("Tiempo_Restante");
            ColsDetalle.Valor_Rescate = pItem.Field<double>("Valor_Rescate");
            ColsDetalle.Marca = pItem.Field<string>("Marca");
            ColsDetalle.Modelo = pItem.Field<string>("Modelo");
            ColsDetalle.Serie = pItem.Field<string>("Serie");
            ColsDetalle.Num_Factura = pItem.Field<string>("Num_Factura");
            // This field and several below get fixed values here, not the values of the same-named
            // columns that Carga_Detalle selects.
            ColsDetalle.tipo_pago = 0;
            ColsDetalle.fecha_compra = pItem.Field<DateTime>("fecha_compra");
            ColsDetalle.Fecha_Venc_Pago = new DateTime(1900, 1, 1);
            ColsDetalle.fecha_ini_dep = pItem.Field<DateTime>("fecha_ini_dep");
            ColsDetalle.fecha_ult_dep = pItem.Field<DateTime>("fecha_ult_dep");
            ColsDetalle.fecha_ult_reva = pItem.Field<DateTime>("fecha_ult_reva");
            ColsDetalle.Fecha_Vent_Liq = new DateTime(1900, 1, 1);
            ColsDetalle.moneda = pItem.Field<int>("moneda");
            ColsDetalle.val_compra_moneda = pItem.Field<double>("val_compra_moneda");
            ColsDetalle.valor_compra = pItem.Field<double>("valor_compra");
            ColsDetalle.valor_actual = pItem.Field<double>("valor_actual");
            ColsDetalle.Valor_Vent_Liq = pItem.Field<double>("Valor_Vent_Liq");
            ColsDetalle.Dep_Acumulada = pItem.Field<double>("Dep_Acumulada");
            ColsDetalle.Dep_Mensual = pItem.Field<double>("Dep_Mensual");
            ColsDetalle.estado = pItem.Field<string>("estado");
            ColsDetalle.observacion = pItem.Field<string>("observacion");
            ColsDetalle.Id_prov_ctaBanc = 0;
            ColsDetalle.id_proveedor = pItem.Field<int>("id_proveedor");
            ColsDetalle.proveedor = pItem.Field<string>("proveedor");
            ColsDetalle.id_responsable = pItem.Field<int>("id_responsable");
            ColsDetalle.responsable = pItem.Field<string>("responsable");
            ColsDetalle.Responsable_ant = "";
            ColsDetalle.Enviado_Interfaz = pItem.Field<bool>("Enviado_Interfaz");
            ColsDetalle.Quien_Creo = pItem.Field<string>("Quien_Creo");
            ColsDetalle.Fecha_Creo = pItem.Field<DateTime>("Fecha_Creo");
            ColsDetalle.Quien_Modifico = "";
            ColsDetalle.Fecha_Modifico = new DateTime(1900, 1, 1);
            ColsDetalle.FechaCierre = new DateTime(1900, 1, 1);
            ColsDetalle.AsientoConta = pItem.Field<int>("AsientoConta");
            ColsDetalle.Usuario_Modifica = pItem.Field<string>("Usuario_Modifica");
            ColsDetalle.Usuario_Fecha_Actualiza = pItem.Field<DateTime>("Usuario_Fecha_Actualiza");
            ColsDetalle.Orden_id = pItem.Field<int>("Orden_id");
            ColsDetalle.Contrato_id = pItem.Field<int>("Contrato_id");
            ColsDetalle.Contrato_tipo = pItem.Field<string>("Contrato_tipo");
            ColsDetalle.id_area = pItem.Field<int>("id_area");
            ColsDetalle.Descripcion_area = pItem.Field<string>("Descripcion_area");

            return ColsDetalle;
        }
        /// <summary>
        /// Loads the AF_Activos rows whose company and Contrato_Id match Cols.Empresa and
        /// Cols.Contrato_id, so it depends on ListKey having just loaded Cols. Found rows go into
        /// _Data as an extra table and are mapped into ColsListDetalle. No rows still returns true,
        /// with an empty Cols.Detalle.
        /// </summary>
        private bool Carga_Detalle()
        {
            bool Result = true;
            try
            {
                // All seven lookups here are full joins. The Where on A's company and contract id
                // below is what limits the result to this contract's assets.
                TJoin JClases = new TJoin(TTipoJoin.Full, "af_clases", "C");
                JClases.Where(new TField("C", "id_empresa"), OperadoresFiltros.IgualQue,
               new TField("A", "id_empresa"));
                JClases.Where(new TField("C", "id_clase"), OperadoresFiltros.IgualQue,
                new TField("A", "id_clase"));

                TJoin JTipo = new TJoin(TTipoJoin.Full, "af_tipos", "T");
                JTipo.Where(new TField("T", "Id_Empresa"), OperadoresFiltros.IgualQue,
               new TField("A", "id_empresa"));
                JTipo.Where(new TField("T", "Id_Tipo"), OperadoresFiltros.IgualQue,
               new TField("A", "id_tipo"));

                TJoin JSubT = new TJoin(TTipoJoin.Full, "AF_Sub_Tipos", "S");
                JSubT.Where(new TField("S", "id_empresa"), OperadoresFiltros.IgualQue,
               new TField("A", "id_empresa"));
                JSubT.Where(new TField("S", "id_sub_tipo"), OperadoresFiltros.IgualQue,
               new TField("A", "id_sub_tipo"));

                // Areas are matched on Id alone, with no company condition, unlike the other
                // lookups.
                TJoin JAreas = new TJoin(TTipoJoin.Full, "pl_areas", "AR");
                JAreas.Where(new TField("AR", "Id"), OperadoresFiltros.IgualQue,
               new TField("A", "id_area"));

                TJoin JDepartamentos = new TJoin(TTipoJoin.Full, "pl_departamentos", "D");
                JDepartamentos.Where(new TField("D", "Empresa"), OperadoresFiltros.IgualQue,
               new TField("A", "id_empresa"));
                JDepartamentos.Where(new TField("D", "Id"), OperadoresFiltros.IgualQue,
               new TField("A", "id_departamento"));

                // The supplier name comes from matching A.proveedor against the supplier Id, while
                // A.id_proveedor and A.proveedor are also selected as plain columns.
                TJoin JProveedor = new TJoin(TTipoJoin.Full, "cxp_proveedores", "E");
                JProveedor.Where(new TField("E", "Empresa"), OperadoresFiltros.IgualQue,
               new TField("A", "id_empresa"));
                JProveedor.Where(new TField("E", "Id"), OperadoresFiltros.IgualQue,
               new TField("A", "proveedor"));

                // The responsible employee is matched through A.id_responsable within the asset's
                // company.
                TJoin JEmpleados = new TJoin(TTipoJoin.Full, "pl_empleados", "P");
                JEmpleados.Where(new TField("P", "Empresa"), OperadoresFiltros.IgualQue,
               new TField("A", "id_empresa"));
                JEmpleados.Where(new TField("P", "empleado"), OperadoresFiltros.IgualQue,
               new TField("A", "id_responsable"));

                TQuery Query = new TQuery(_Transaccion.Conexion);

                Query.Selected(new TField("A", "Num_Activo"));
                Query.Selected(new TField("A", "Num_Anterior"));
                Query.Selected(new TField("A", "id_empresa"));
                Query.Selected(new TField("A", "id_clase"));
                Query.Selected(new TField("C", "Des_clase", "Descripcion_clase"));
                Query.Selected(new TField("A", "id_tipo"));
                Query.Selected(new TField("T", "Des_tipo", "Descripcion_tipo"));
                Query.Selected(new TField("A", "id_sub_tipo"));
                Query.Selected(new TField("S", "Des_subtipo", "Descripcion_subtipo"));
                Query.Selected(new TField("A", "Descripcion"));
                Query.Selected(new TField("A", "id_departamento"));
                Query.Selected(new TField("D", "Descripcion", "Descripcion_departamento"));
                Query.Selected(new TField("A", "Tipo_Deprecia"));
                Query.Selected(new TField("A", "Tiempo_Deprecia"));
                Query.Selected(new TField("A", "Tiempo_Restante"));
                Query.Selected(new TField("A", "Valor_Rescate"));
                Query.Selected(new TField("A", "Marca"));
                Query.Selected(new TField("A", "Modelo"));
                Query.Selected(new TField("A", "Serie"));
                Query.Selected(new TField("A", "Num_Factura"));
                Query.Selected(new TField("A", "tipo_pago"));
                Query.Selected(new TField("A", "fecha_compra"));
                Query.Selected(new TField("A", "Fecha_Venc_Pago"));
                Query.Selected(new TField("A", "fecha_ini_dep"));
                Query.Selected(new TField("A", "fecha_ult_dep"));
                Query.Selected(new TField("A", "fecha_ult_reva"));
                Query.Selected(new TField("A", "Fecha_Vent_Liq"));
                Query.Selected(new TField("A", "moneda"));
                Query.Selected(new TField("A", "val_compra_moneda"));
                Query.Selected(new TField("A", "valor_compra"));
                Query.Selected(new TField("A", "valor_actual"));
                Query.Selected(new TField("A", "Valor_Vent_Liq"));
                Query.Selected(new TField("A", "Dep_Acumulada"));
                Query.Selected(new TField("A", "Dep_Mensual"));
                Query.Selected(new TField("A", "estado"));
                Query.Selected(new TField("A", "observacion"));
                Query.Selected(new TField("A", "id_prov_ctaBanc"));
                Query.Selected(new TField("A", "id_proveedor"));
                Query.Selected(new TField("A", "proveedor"));
                Query.Selected(new TField("A", "id_responsable"));
                Query.Selected(new TField("A", "responsable"));
                Query.Selected(new TField("A", "Responsable_ant"));
                Query.Selected(new TField("A", "Enviado_Interfaz"));
                Query.Selected(new TField("A", "Quien_Creo"));
                Query.Selected(new TField("A", "Fecha_Creo"));
                Query.Selected(new TField("A", "Quien_Modifico"));
                Query.Selected(new TField("A", "Fecha_Modifico"));
                Query.Selected(new TField("A", "FechaCierre"));
                Query.Selected(new TField("A", "AsientoConta"));
                Query.Selected(new TField("A", "Usuario_Modifica"));
                Query.Selected(new TField("A", "Usuario_Fecha_Actualiza"));
                Query.Selected(new TField("A", "Orden_id"));
                Query.Selected(new TField("A", "Contrato_id"));
                Query.Selected(new TField("A", "Contrato_tipo"));
                Query.Selected(new TField("A", "id_area"));
                Query.Selected(new TField("AR", "Descripcion", "Descripcion_area"));

                Query.From(new TFrom("AF_Activos", "A"));
                Query.From(JClases);
                Query.From(JTipo);
                Query.From(JSubT);
                Query.From(JAreas);
                Query.From(JDepartamentos);
                Query.From(JProveedor);
                Query.From(JEmpleados);
                // Both conditions must hold. With Contrato_id 0, for example after a failed
                // Guardar, only assets whose Contrato_Id is 0 would be loaded.
                Query.Where(
               new TField("A", "id_empresa"),
               OperadoresFiltros.IgualQue,
               new TValue(Cols.Empresa));

                Query.Where(
               new TField("A", "Contrato_Id"),
               OperadoresFiltros.IgualQue,
               new TValue(Cols.Contrato_id));

                if (Query.Open())
                {
                    if (Query.RowCount > 0)
                    {
                        _Eof = false;
                        // A DataSet rejects a second table with the same name, so this one is
                        // named "Detalle" to sit beside the contract table that ListKey added.
                        Query.Data.TableName = "Detalle";
                        _Data.Tables.Add(Query.Data);
                        
                        // ColsListDetalle starts anew for this contract, and Cols.Detalle is given
                        // that same list object.
                        ColsListDetalle = new List<TREG_Contratos_Detalle>();
                        foreach (DataRow Item in Query.Data.Rows)
                        {
                            ColsListDetalle.Add(Record_ColDetalle(Item));
                        }
                        Cols.Detalle = ColsListDetalle;
                        Result = true;
                    }
                    else
                    {
                        // With no assets the call still succeeds. _Eof marks the empty result, and
                        // Cols.Detalle becomes an empty list rather than holding another
                        // contract's assets.
                        Clear();
                        Cols.Detalle = new List<TREG_Contratos_Detalle>();
                        _Eof = true;
                        Result = true;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, Query.MSG_Error, "Carga_Detalle");
                    MsgError = Query.MSG_Error;
                    Result = false;
                }
            }
            catch (Exception Ex)
            {
                // Here the exception's source is passed as the third argument, where the other
                // handlers pass their own method name.
                Metodos.Save_Msg(this, Ex.Message, Ex.Source);
                MsgError = Ex.Message;
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Reloads one contract by Cols.Empresa and Cols.Contrato_id, which the caller must set
        /// first, and then loads its assets. Cols is replaced by a new object built from the row,
        /// so any other values the caller put in Cols are dropped. The result is Carga_Detalle's: a
        /// contract with no assets returns true, and a contract that is found but whose asset query
        /// fails returns false.
        /// </summary>
        public bool ListKey()
        {
            try
            {
                TQuery Query = new TQuery(_Transaccion.Conexion);

                Query.Selected(new TField("A", "Empresa"));
                Query.Selected(new TField("A", "Contrato_id"));
                Query.Selected(new TField("A", "Numero_Contrato"));
                Query.Selected(new TField("A", "Tipo"));
                Query.Selected(new TField("A", "Estado_Contrato"));
                Query.Selected(new TField("A", "Fecha_contrato"));
                Query.Selected(new TField("A", "Fecha_vencimiento"));
                Query.Selected(new TField("A", "Monto_Contrato"));
                Query.Selected(new TField("A", "Valor_residual"));
                Query.Selected(new TField("A", "Observacion"));
                Query.Selected(new TField("A", "Descripcion"));
                Query.Selected(new TField("A", "Ubicacion"));
                Query.Selected(new TField("A", "Usuario_crea"));
                Query.Selected(new TField("A", "Usuario_modifica"));
                Query.Selected(new TField("A", "Responsable_empleado"));
                Query.From(new TFrom("AF_Contratos", "A"));
                // Full joins here; the Where on A's company and contract id below keeps only rows
                // that actually have this contract.
                Nombres(Query, TTipoJoin.Full);

                Query.Where(
                new TField("A", "Empresa"),
                OperadoresFiltros.IgualQue,
                new TValue(Cols.Empresa));

                Query.Where(
                new TField("A", "Contrato_id"),
                OperadoresFiltros.IgualQue,
                new TValue(Cols.Contrato_id));

                if (Query.Open())
                {
                    if (Query.RowCount > 0)
                    {
                        _Eof = false;
                        Clear();
                        _Data.Tables.Add(Query.Data);
                        // Record_Load must run before Carga_Detalle. Carga_Detalle sets
                        // Cols.Detalle, and if Record_Load ran afterwards it would replace Cols
                        // and lose that list.
                        Record_Load();
                        return Carga_Detalle();
                    }
                    else
                    {
                        // Unlike Listar's empty case, a missing contract is also written to the
                        // log.
                        Metodos.Save_Msg(this, "No se encontró el registro", "ListKey");
                        MsgError = "No se encontró el registro";
                        return false;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, Query.MSG_Error, "ListKey");
                    MsgError = Query.MSG_Error;
                    return false;
                }
            }
            catch (Exception Ex)
            {
                Metodos.Save_Msg(this, Ex.Message, "ListKey");
                MsgError = Ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the AF_Contratos rows of Cols.Empresa whose Numero_Contrato equals
        /// Cols.Numero_Contrato. No Contrato_id condition is applied.
        /// </summary>
        public bool Eliminar()
        {
            // The condition is company plus Numero_Contrato, so if several rows of one company
            // share a number, all of them are deleted. File links in AF_Activos_Imagenes are not
            // touched here.
            try
            {
                bool Result = true;
                TDelete Delete = new TDelete(_Transaccion.Conexion);
                Delete.Table = "AF_Contratos";
                Delete.Where(
                new TField("Empresa"),
                OperadoresFiltros.IgualQue,
                new TValue(Cols.Empresa));
                Delete.Where(
                new TField("Numero_Contrato"),
                OperadoresFiltros.IgualQue,
                new TValue(Cols.Numero_Contrato));
                if (!Delete.Execute())
                {
                    Metodos.Save_Msg(this, Delete.MSG_Error, "Eliminar");
                    MsgError = Delete.MSG_Error;
                    Result = false;
                }
                return Result;
            }
            catch (Exception Ex)
            {
                Metodos.Save_Msg(this, Ex.Message, "Eliminar");
                MsgError = Ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Updates the row matched by Cols.Empresa and Cols.Numero_Contrato. Because the number is
        /// also the key, it cannot be changed this way. Empresa and Contrato_id are not updated.
        /// </summary>
        public bool Modificar()
        {
            try
            {
                bool Result = true;
                // Usuario_crea is written as well, so Cols must still carry the original creator
                // or that value is overwritten. Numero_Contrato is set to the same value it is
                // matched on.
                TUpdate Update = new TUpdate(_Transaccion.Conexion);
                Update.Table = "AF_Contratos";
                Update.SetValue("Numero_Contrato", new TValue(Cols.Numero_Contrato));
                Update.SetValue("Tipo", new TValue(Cols.Tipo));
                Update.SetValue("Fecha_contrato", new TValue(Cols.Fecha_contrato));
                Update.SetValue("Fecha_vencimiento", new TValue(Cols.Fecha_vencimiento));
                Update.SetValue("Monto_Contrato", new TValue(Cols.Monto_Contrato));
                Update.SetValue("Valor_residual", new TValue(Cols.Valor_residual));
                Update.SetValue("Observacion", new TValue(Cols.Observacion));
                Update.SetValue("Descripcion", new TValue(Cols.Descripcion));
                Update.SetValue("Ubicacion", new TValue(Cols.Ubicacion));
                Update.SetValue("Usuario_crea", new TValue(Cols.Usuario_crea));
                Update.SetValue("Usuario_modifica", new TValue(Cols.Usuario_modifica));
                Update.SetValue("Responsable_empleado", new TValue(Cols.Responsable_empleado));
                Update.SetValue("Estado_Contrato", new TValue(Cols.Estado_Contrato));
                Update.SetValue("Arrendante_id", new TValue(Cols.Arrendante_ID));
                Update.SetValue("Moneda", new TValue(Cols.Moneda));


                // The key is the company and Numero_Contrato, so another company's contract with
                // the same number keeps its values.
                Update.Where(
                new TField("Empresa"),
                OperadoresFiltros.IgualQue,
                new TValue(Cols.Empresa));
                Update.Where(
                new TField("Numero_Contrato"),
                OperadoresFiltros.IgualQue,
                new TValue(Cols.Numero_Contrato));
                if (!Update.Execute())
                {
                    Metodos.Save_Msg(this, Update.MSG_Error, "Modificar");
                    MsgError = Update.MSG_Error;
                    Result = false;
                }
                return Result;
            }
            catch (Exception Ex)
            {
                Metodos.Save_Msg(this, Ex.Message, "Modificar");
                MsgError = Ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Lists all contracts of one company, ordered by Contrato_id, with the same joins as
        /// ListKey. It has no try/catch, so exceptions reach the caller. Results go into a new
        /// ColsList, which is also returned. If the query fails, the list comes back empty and the
        /// error is recorded.
        /// </summary>
        public List<TREG_Contratos> Lista_Web(int pEmp_Id)
        {
            // ColsList is replaced first, so if the query fails or throws, ColsList is already a
            // new empty list.
            ColsList = new List<TREG_Contratos>();
            TQuery Query = new TQuery(_Transaccion.Conexion);

            Query.Selected(new TField("A", "Empresa"));
            Query.Selected(new TField("A", "Contrato_id"));
            Query.Selected(new TField("A", "Numero_Contrato"));
            Query.Selected(new TField("A", "Tipo"));
            Query.Selected(new TField("A", "Estado_Contrato"));
            Query.Selected(new TField("A", "Fecha_contrato"));
            Query.Selected(new TField("A", "Fecha_vencimiento"));
            Query.Selected(new TField("A", "Monto_Contrato"));
            Query.Selected(new TField("A", "Valor_residual"));
            Query.Selected(new TField("A", "Observacion"));
            Query.Selected(new TField("A", "Descripcion"));
            Query.Selected(new TField("A", "Ubicacion"));
            Query.Selected(new TField("A", "Usuario_crea"));
            Query.Selected(new TField("A", "Usuario_modifica"));
            Query.Selected(new TField("A", "Responsable_empleado"));

            Query.From(new TFrom("AF_Contratos", "A"));
            Nombres(Query, TTipoJoin.Full);

            Query.Where(
            new TField("A", "Empresa"),
            OperadoresFiltros.IgualQue,
            new TValue(pEmp_Id));

            // Ordered by Contrato_id, which differs from Listar's order by number.
            Query.OrdenBy(
            new TField("A", "Contrato_id"),
            TipoOrden.Ascendente);

            // There is no RowCount check. Zero rows give an empty list and leave MsgError
            // unchanged. Every row passes through Record_Col, so Cols ends up as the last
            // contract.
            if (Query.Open())
            {
                foreach (DataRow Item in Query.Data.Rows)
                {
                    ColsList.Add(Record_Col(Item));
                }
            }
            else
            {
                Metodos.Save_Msg(this, Query.MSG_Error, "Lista_Web");
                MsgError = Query.MSG_Error;
            }
            return ColsList;
        }

        /// <summary>
        /// Adds one row from pArchivo, carrying both a contract id and an asset id. Nothing here
        /// checks for an existing row with the same URL, so repeated calls add duplicates unless
        /// the table rejects them.
        /// </summary>
        public bool InsertFile(TRegContratoArchivos pArchivo)
        {
            try
            {
                bool Result = true;
                TInsert Insert = new TInsert(_Transaccion.Conexion);
                Insert.Table = "AF_Activos_Imagenes";

                Insert.Into("Empresa", new TValue(pArchivo.Empresa));
                Insert.Into("Contrato_id", new TValue(pArchivo.Contrato_id));
                Insert.Into("Activo_id", new TValue(pArchivo.Activo_id));
                Insert.Into("URL_Imagen", new TValue(pArchivo.URL_Imagen));
                Insert.Into("Usuario_crea", new TValue(pArchivo.Usuario_crea));
                Insert.Into("Usuario_modifica", new TValue(pArchivo.Usuario_modifica));

                if (!Insert.Execute())
                {
                    Metodos.Save_Msg(this, Insert.MSG_Error, "InsertFile");
                    MsgError = Insert.MSG_Error;
                    Result = false;
                }
                return Result;
            }
            catch (Exception Ex)
            {
                Metodos.Save_Msg(this, Ex.Message, "InsertFile");
                MsgError = Ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the link rows of one company and contract, with pParam.NumContrato compared
        /// against Contrato_id, whose URL_Imagen equals pParam.URLArchivo. With NumActivo 7 only
        /// asset 7's link goes; with 0 or less the Activo_id condition is skipped and that URL is
        /// removed for every asset of the contract.
        /// </summary>
        public bool DeleteFile(ParamFilter pParam)
        {
            try
            {
                bool Result = true;
                TDelete Delete = new TDelete(_Transaccion.Conexion);
                Delete.Table = "AF_Activos_Imagenes";
                Delete.Where(
                new TField("Empresa"),
                OperadoresFiltros.IgualQue,
                new TValue(pParam.Empresa));
                Delete.Where(
                new TField("Contrato_id"),
                OperadoresFiltros.IgualQue,
                new TValue(pParam.NumContrato));
                if (pParam.NumActivo > 0)
                {
                    Delete.Where(
                     new TField("Activo_id"),
                    OperadoresFiltros.IgualQue,
                    new TValue(pParam.NumActivo));
                }
                Delete.Where(
                new TField("URL_Imagen"),
                OperadoresFiltros.IgualQue,
                new TValue(pParam.URLArchivo));
                if (!Delete.Execute())
                {
                    Metodos.Save_Msg(this, Delete.MSG_Error, "DeleteFile");
                    MsgError = Delete.MSG_Error;
                    Result = false;
                }
                return Result;
            }
            catch (Exception Ex)
            {
                Metodos.Save_Msg(this, Ex.Message, "DeleteFile");
                MsgError = Ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns a lazy LINQ projection over Query.Data. Rows become TRegContratoArchivos only
        /// when the caller enumerates, which happens outside this try/catch, so a null int column
        /// throws there, and each new enumeration maps the rows again.
        /// </summary>
        public  IEnumerable<TRegContratoArchivos> GetFiles(ParamFilter param)
        {
            try
            {
                TQuery Query = new TQuery(_Transaccion.Conexion);

                Query.Selected(new TField("A", "Empresa"));
                Query.Selected(new TField("A", "Contrato_id"));
                Query.Selected(new TField("A", "Activo_id"));
                Query.Selected(new TField("A", "URL_Imagen"));

                Query.From(new TFrom("AF_Activos_Imagenes", "A"));

                // Filters by contract and company only, so every link row of the contract is
                // returned, whatever its Activo_id.
                Query.Where(
                    new TField("A", "Contrato_id"),
                    OperadoresFiltros.IgualQue,
                    new TValue(param.NumContrato));
                Query.Where(
                    new TField("A", "Empresa"),
                    OperadoresFiltros.IgualQue,
                    new TValue(param.Empresa));

                if (Query.Open())
                {
                    if (Query.RowCount > 0)
                    {
                        _Eof = false;
                        Clear();
                        var Lista = Query.Data.AsEnumerable().Select(row =>
                         new TRegContratoArchivos
                         {
                             Empresa = row.Field<int>("Empresa"),
                             Contrato_id = row.Field<int>("Contrato_id"),
                             Activo_id = row.Field<int>("Activo_id"),
                             URL_Imagen = row.Field<string>("URL_Imagen")
                         }
                            );
                        return Lista;
                    }
                    else
                    {
                        // An empty result is not logged, but it sets MsgError and returns an empty
                        // sequence, the same as a failed query does.
                        MsgError = "No hay datos por mostrar";
                        return Enumerable.Empty<TRegContratoArchivos>();
                    }
                }
                else
                {
                    // Failures here are logged under the name "Listar", the same name Listar uses.
                    Metodos.Save_Msg(this, Query.MSG_Error, "Listar");
                    MsgError = Query.MSG_Error;
                    return Enumerable.Empty<TRegContratoArchivos>();
                }
            }
            catch (Exception Ex)
            {
                Metodos.Save_Msg(this, Ex.Message, "Listar");
                MsgError = Ex.Message;
                // An exception gives null rather than an empty sequence, so callers must check for
                // null as well as for no items.
                return null;
            }
        }
    }
}
