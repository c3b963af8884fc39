/*
 * Keeps the AF_Activos rows that belong to a contract, one row at a time through Cols or in bulk
 * from an uploaded DataSet. The single-row methods read the company, contract and asset keys from
 * Cols. On failure they return false, set MsgError and log the message through Metodos.Save_Msg.
 * Validacion_Masiva drives the bulk path: it copies the upload into a work table of its own, marks
 * invalid rows there by looking up catalog descriptions, and writes to AF_Activos inside one
 * transaction only when no row was marked. New asset numbers come from GetNext_Identity, one above
 * the current maximum, for both paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVAVEX.AccesoDatos;
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;

namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// Works on one contract's asset lines through the connection and transaction inherited from
    /// TManagerTable; callers fill Cols before calling any public method.
    /// </summary>
    public class TContratoDetalle : TManagerTable
    {
        #region Variables de Clase
        /// <summary>
        /// Row buffer that every single-row method reads its keys and values from, and that
        /// Validacion_Masiva fills with the company, contract and user of a bulk load.
        /// </summary>
        public TREG_Contratos_Detalle Cols { get; set; }
        public List<TREG_Contratos_Detalle> ColsList { get; set; }
        #endregion

        #region << -= Constructor =- >>
        /// <summary>
        /// MsgError starts empty, so a caller reading it after a call that succeeded finds no
        /// leftover text.
        /// </summary>
        public TContratoDetalle(Acceso_Generico pConexion) : base(pConexion)
        {
            Cols = new TREG_Contratos_Detalle();
            ColsList = new List<TREG_Contratos_Detalle>();
            MsgError = "";
        }
        #endregion
        #region << -= Metodos Propios del Maestro de Contratos Detalle =-  >>
        /// <summary>
        /// True only when the query succeeds and finds at least one AF_Activos row with the same
        /// company and Num_Anterior as Cols; a failed query also returns false, so MsgError tells
        /// the two cases apart.
        /// </summary>
        public bool ExisteActivo()
        {
            try
            {
                // The query runs on the transaction's connection, so it sees rows written earlier
                // in the same open transaction.
                TQuery lQry = new TQuery(_Transaccion.Conexion);
                lQry.Selected(new TField("A", "Num_Anterior"));
                lQry.From(new TFrom("AF_Activos", "A"))
                .Where(new TField("id_empresa"), OperadoresFiltros.Igual, new TValue(Cols.id_empresa))
               .Where(new TField("Num_Anterior"), OperadoresFiltros.Igual, new TValue(Cols.Num_Anterior));
                if (lQry.Open())
                {
                    return lQry.RowCount > 0;
                }
                else
                {
                    Metodos.Save_Msg(this, lQry.MSG_Error, "ExisteActivo");
                    MsgError = lQry.MSG_Error;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, ex.Source);
                MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Writes one AF_Activos row from Cols under a new Num_Activo. Columns not in Cols are
        /// fixed: Num_Factura is empty, Fecha_Creo is the client clock, and Usuario_Fecha_Actualiza
        /// is built with TGetDate. Both id_prov_ctaBanc and id_proveedor take Cols.id_proveedor,
        /// and both val_compra_moneda and valor_compra take Cols.valor_compra.
        /// </summary>
        public bool Insert()
        {
            try
            {
                bool lResult = true;
                TInsert lInsert = new TInsert(_Transaccion.Conexion);
                lInsert.Table = "AF_Activos";
                // GetNext_Identity runs before the insert is sent, and it returns 0 when its own
                // query fails. The three depreciation dates below derive from fecha_compra:
                // fecha_ini_dep and fecha_ult_reva equal it, and fecha_ult_dep is one month
                // earlier. DateTime.AddMonths clamps to the end of the month, so day 31 of a month
                // becomes the last day of the previous month.
                lInsert.Into("Num_Activo", new TValue(this.GetNext_Identity()))
                .Into("Num_Anterior", new TValue(Cols.Num_Anterior))
                .Into("id_empresa", new TValue(Cols.id_empresa))
                .Into("id_clase", new TValue(Cols.id_clase))
                .Into("id_tipo", new TValue(Cols.id_tipo))
                .Into("id_sub_tipo", new TValue(Cols.id_sub_tipo))
                .Into("Descripcion", new TValue(Cols.Descripcion))
                .Into("id_departamento", new TValue(Cols.id_departamento))
                .Into("Deprecia", new TValue(Cols.Deprecia))
                .Into("Tipo_Deprecia", new TValue(Cols.Tipo_Deprecia))
                .Into("Tiempo_Deprecia", new TValue(Cols.Tiempo_Deprecia))
                .Into("Tiempo_Restante", new TValue(Cols.Tiempo_Restante))
                .Into("Valor_Rescate", new TValue(Cols.Valor_Rescate))
                .Into("Marca", new TValue(Cols.Marca))
                .Into("Modelo", new TValue(Cols.Modelo))
                .Into("Serie", new TValue(Cols.Serie))
                .Into("Num_Factura", new TValue(""))
                .Into("fecha_compra", new TValue(Cols.fecha_compra))
                .Into("fecha_ini_dep", new TValue(Cols.fecha_compra))
                .Into("fecha_ult_dep", new TValue(Cols.fecha_compra.AddMonths(-1)))
                .Into("fecha_ult_reva", new TValue(Cols.fecha_compra))
                .Into("moneda", new TValue(Cols.moneda))
                .Into("val_compra_moneda", new TValue(Cols.valor_compra))
                .Into("valor_compra", new TValue(Cols.valor_compra))
                .Into("valor_actual", new TValue(Cols.valor_actual))
                .Into("Valor_Vent_Liq", new TValue(Cols.Valor_Vent_Liq))
                .Into("Dep_Acumulada", new TValue(Cols.Dep_Acumulada))
                .Into("Dep_Mensual", new TValue(Cols.Dep_Mensual))
                .Into("estado", new TValue(Cols.estado))
                .Into("observacion", new TValue(Cols.observacion))
                .Into("id_prov_ctaBanc", new TValue(Cols.id_proveedor))
                .Into("proveedor", new TValue(Cols.proveedor))
                .Into("responsable", new TValue(Cols.responsable))
                .Into("Enviado_Interfaz", new TValue(Cols.Enviado_Interfaz))
                .Into("Quien_Creo", new TValue(Cols.Quien_Creo))
                .Into("Fecha_Creo", new TValue(DateTime.Now))
                .Into("AsientoConta", new TValue(Cols.AsientoConta))
                .Into("Orden_id", new TValue(Cols.Orden_id))
                .Into("Contrato_id", new TValue(Cols.Contrato_id))
                .Into("Contrato_Tipo", new TValue(Cols.Contrato_tipo))
                .Into("id_area", new TValue(Cols.id_area))
                .Into("id_proveedor", new TValue(Cols.id_proveedor))
                .Into("id_responsable", new TValue(Cols.id_responsable))
                .Into("Usuario_Modifica", new TValue(Cols.Quien_Creo))
                .Into("Usuario_Fecha_Actualiza", new TGetDate());

                // The step name "Guardar" is passed to Save_Msg here and in the catch, so both
                // failure paths of Insert log under the same name.
                if (!lInsert.Execute())
                {
                    Metodos.Save_Msg(this, lInsert.MSG_Error, "Guardar");
                    MsgError = lInsert.MSG_Error;
                    lResult = false;
                }
                return lResult;
            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, "Guardar");
                MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Overwrites every listed column of the row matched by company, Num_Activo and Contrato_Id
        /// with the values in Cols, so Cols must hold the full current row first, or blanks and
        /// defaults replace stored data. Like Insert, it recomputes the depreciation dates from
        /// fecha_compra. Unlike Insert, it takes val_compra_moneda from Cols.val_compra_moneda
        /// rather than from valor_compra.
        /// </summary>
        public bool Modificar()
        {
            try
            {

                TUpdate lUpdate = new TUpdate(_Transaccion.Conexion);
                lUpdate.Table = "AF_Activos";
                // Contrato_id is set and also used in the filter, so a row cannot be moved to
                // another contract by this update; the value written always equals the one
                // matched.
                lUpdate.SetValue("Num_Anterior", new TValue(Cols.Num_Anterior))
                .SetValue("id_empresa", new TValue(Cols.id_empresa))
                .SetValue("id_clase", new TValue(Cols.id_clase))
                .SetValue("id_tipo", new TValue(Cols.id_tipo))
                .SetValue("id_sub_tipo", new TValue(Cols.id_sub_tipo))
                .SetValue("Descripcion", new TValue(Cols.Descripcion))
                .SetValue("id_departamento", new TValue(Cols.id_departamento))
                .SetValue("Deprecia", new TValue(Cols.Deprecia))
                .SetValue("Tipo_Deprecia", new TValue(Cols.Tipo_Deprecia))
                .SetValue("Tiempo_Deprecia", new TValue(Cols.Tiempo_Deprecia))
                .SetValue("Tiempo_Restante", new TValue(Cols.Tiempo_Restante))
                .SetValue("Valor_Rescate", new TValue(Cols.Valor_Rescate))
                .SetValue("Marca", new TValue(Cols.Marca))
                .SetValue("Modelo", new TValue(Cols.Modelo))
                .SetValue("Serie", new TValue(Cols.Serie))
                .SetValue("icono", new TValue(Cols.icono))
                .SetValue("Num_Factura", new TValue(Cols.Num_Factura))
                .SetValue("tipo_pago", new TValue(Cols.tipo_pago))
                .SetValue("fecha_compra", new TValue(Cols.fecha_compra))
                .SetValue("fecha_ini_dep", new TValue(Cols.fecha_compra))
                .SetValue("fecha_ult_dep", new TValue(Cols.fecha_compra.AddMonths(-1)))
                .SetValue("fecha_ult_reva", new TValue(Cols.fecha_compra))
                .SetValue("moneda", new TValue(Cols.moneda))
                .SetValue("val_compra_moneda", new TValue(Cols.val_compra_moneda))
                .SetValue("valor_compra", new TValue(Cols.valor_compra))
                .SetValue("valor_actual", new TValue(Cols.valor_actual))
                .SetValue("Valor_Vent_Liq", new TValue(Cols.Valor_Vent_Liq))
                .SetValue("Dep_Acumulada", new TValue(Cols.Dep_Acumulada))
                .SetValue("Dep_Mensual", new TValue(Cols.Dep_Mensual))
                .SetValue("estado", new TValue(Cols.estado))
                .SetValue("observacion", new TValue(Cols.observacion))
                .SetValue("id_prov_ctaBanc", new TValue(Cols.id_proveedor))
                .SetValue("proveedor", new TValue(Cols.proveedor))
                .SetValue("responsable", new TValue(Cols.responsable))
                .SetValue("Responsable_ant", new TValue(Cols.Responsable_ant))
                .SetValue("Enviado_Interfaz", new TValue(Cols.Enviado_Interfaz))
                .SetValue("Quien_Modifico", new TValue(Cols.Quien_Modifico))
                .SetValue("Fecha_Modifico", new TGetDate())
                .SetValue("FechaCierre", new TValue(Cols.FechaCierre))
                .SetValue("AsientoConta", new TValue(Cols.AsientoConta))
                .SetValue("Orden_id", new TValue(Cols.Orden_id))
                .SetValue("Contrato_id", new TValue(Cols.Contrato_id))
                .SetValue("id_responsable", new TValue(Cols.id_responsable))
                .SetValue("id_area", new TValue(Cols.id_area))
                .SetValue("id_proveedor", new TValue(Cols.id_proveedor))
                .SetValue("Contrato_Tipo", new TValue(Cols.Contrato_tipo))
                .SetValue("Usuario_Modifica", new TValue(Cols.Quien_Modifico))
                .SetValue("Usuario_Fecha_Actualiza", new TGetDate())
                .Where(new TField("id_empresa"), OperadoresFiltros.Igual, new TValue(Cols.id_empresa))
                .Where(new TField("Num_Activo"), OperadoresFiltros.Igual, new TValue(Cols.Num_Activo))
                .Where(new TField("Contrato_Id"), OperadoresFiltros.Igual, new TValue(Cols.Contrato_id));
                if (lUpdate.Execute())
                {
                    return true;
                }
                else
                {
                    Metodos.Save_Msg(this, lUpdate.MSG_Error, "Modificar");
                    MsgError = lUpdate.MSG_Error;
                    return false;
                }

            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, ex.Source);
                MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// pCS and pContainer open the blob storage holding the asset's images. The stored files go
        /// first; if that step fails, the exception below skips the row delete, so the database row
        /// stays and false is returned.
        /// </summary>
        public bool Remove(string pCS, string pContainer)
        {
            try
            {
                // Because the files are deleted before the row, a failure in the row delete leaves
                // the row in place with its files already removed.
                if (!DeleteFilesFromActivo(pCS, pContainer))
                {
                    // This message replaces the one DeleteFilesFromActivo set, because the catch
                    // below copies ex.Message into MsgError.
                    throw new Exception("No se pudo eliminar los archivos subidos relacionados a este activo");
                }

                TDelete lDelete = new TDelete(_Transaccion.Conexion);
                lDelete.Table = "AF_Activos";
                // The row is matched by company, contract and Num_Activo together, the same three
                // keys DeleteFilesFromActivo uses to find the images.
                lDelete.Where(new TField("id_empresa"), OperadoresFiltros.Igual, new TValue(Cols.id_empresa))
                .Where(new TField("Contrato_id"), OperadoresFiltros.Igual, new TValue(Cols.Contrato_id))
                .Where(new TField("Num_Activo"), OperadoresFiltros.Igual, new TValue(Cols.Num_Activo));
                if (lDelete.Execute())
                {
                    return true;
                }
                else
                {
                    Metodos.Save_Msg(this, lDelete.MSG_Error, "Borrar_Detalle");
                    MsgError = lDelete.MSG_Error;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, ex.Source);
                MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Reads URL_Imagen from AF_Activos_Imagenes for the Cols company, contract and asset, and
        /// deletes each blob by that value. The image rows themselves stay in the table. With no
        /// matching rows it returns true without opening storage. If a DeleteBlob call throws, the
        /// blobs after it are skipped and false is returned.
        /// </summary>
        private bool DeleteFilesFromActivo(string pConnectionString, string pContainer)
        {
            try
            {
                TQuery lQry = new TQuery(_Transaccion.Conexion);
                lQry.Selected(new TField("A", "URL_Imagen"));
                // Here the company column is named Empresa and the asset column Activo_id, which
                // hold the Cols id_empresa and Num_Activo values.
                lQry.From(new TFrom("AF_Activos_Imagenes", "A"))
                    .Where(new TField("Empresa"), OperadoresFiltros.Igual, new TValue(Cols.id_empresa))
                    .Where(new TField("Contrato_id"), OperadoresFiltros.Igual, new TValue(Cols.Contrato_id))
                    .Where(new TField("Activo_id"), OperadoresFiltros.Igual, new TValue(Cols.Num_Activo));
                if (lQry.Open())
                {

                    if (lQry.RowCount > 0)
                    {
                        // The storage client is created only when at least one image row exists.
                        AzureStorageBLOB blob = new AzureStorageBLOB(pConnectionString, pContainer);

                        foreach (System.Data.DataRow r in lQry.Data.Rows)
                        {
                            blob.DeleteBlob(r["URL_Imagen"].ToString());
                        }

                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, lQry.MSG_Error, "DeleteFilesFromActivo");
                    MsgError = lQry.MSG_Error;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, ex.Source);
                MsgError = ex.Message;
                return false;
            }
        }

        #endregion
        #region << -= Funciones =- >>
        /// <summary>
        /// Creates the work table pTabla, bulk-copies the first table of pDsContratos into it, and
        /// sets Error and MsgError on each row that fails a check. It then puts the rows with a
        /// message into _Data as "Errores". The table creation and the bulk copy each use a
        /// connection of their own, outside _Transaccion, so the work table exists before any
        /// transaction starts. Any failure ends in the catch, which sets MsgError and returns
        /// false.
        /// </summary>
        private bool Validacion_Errores_Masiva(System.Data.DataSet pDsContratos, string pTabla, int pAccion)
        {
            try
            {
                // The CREATE TABLE runs and is committed on this separate connection, so the table
                // outlives any later rollback and must be dropped explicitly.
                using(SqlConnection myConnection = new SqlConnection(_Transaccion.Conexion.StringDeConexion))
                {
                    try
                    {
                        StringBuilder sqlCreaTable = new StringBuilder("");
                        // QuoteIdentifier brackets the name and escapes any closing bracket, so
                        // the generated name is used as one identifier.
                        sqlCreaTable.Append("Create Table " + new SqlCommandBuilder().QuoteIdentifier(pTabla) + " (");
                        sqlCreaTable.Append("id_empresa int,");
                        sqlCreaTable.Append("contrato_id int,");
                        sqlCreaTable.Append("Num_Activo Varchar(50),");
                        sqlCreaTable.Append("Descripcion Varchar(100),");
                        sqlCreaTable.Append("Clase Varchar(50),");
                        sqlCreaTable.Append("Tipo Varchar(50),");
                        sqlCreaTable.Append("Subtipo Varchar(50),");
                        sqlCreaTable.Append("Area Varchar(50),");
                        sqlCreaTable.Append("Departamento Varchar(50),");
                        sqlCreaTable.Append("Marca Varchar(50),");
                        sqlCreaTable.Append("Modelo Varchar(50),");
                        sqlCreaTable.Append("Serie Varchar(50),");
                        sqlCreaTable.Append("Fecha_Compra datetime,");
                        // decimal(12,3) holds up to nine integer digits and three decimals; larger
                        // uploaded amounts make the bulk copy fail.
                        sqlCreaTable.Append("Valor_Compra decimal (12,3),");
                        sqlCreaTable.Append("Observacion Varchar(255),");
                        sqlCreaTable.Append("Responsable Varchar(120),");
                        // Error and MsgError arrive with the upload. Every check after the class
                        // check only touches rows whose Error is 0, and the final query reports
                        // rows whose MsgError differs from ''. In SQL a NULL is never unequal to
                        // '', so uploaded rows need Error 0 and an empty MsgError to be checked
                        // and reported as expected.
                        sqlCreaTable.Append("Error bit,");
                        sqlCreaTable.Append("MsgError Varchar(250)");
                        sqlCreaTable.Append(")");

                        SqlCommand myCommand = new SqlCommand(sqlCreaTable.ToString(), myConnection);
                        myCommand.Connection.Open();
                        myCommand.ExecuteNonQuery();
                        myCommand.Connection.Close();

                    }
                    catch (Exception ex)
                    {
                        // Only the message is kept; the outer catch turns it into MsgError and the
                        // method returns false.
                        throw new Exception(ex.Message);
                    }
                }

                // Without column mappings SqlBulkCopy matches source and target columns by
                // position, so the DataSet's first table must list its columns in the same order
                // as the CREATE TABLE above.
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(_Transaccion.Conexion.StringDeConexion))
                {
                    bulkCopy.DestinationTableName = pTabla;
                    bulkCopy.BulkCopyTimeout = 30;
                    try
                    {

                        // Only Tables[0] is copied; any other table in the DataSet is ignored.
                        bulkCopy.WriteToServer(pDsContratos.Tables[0]);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    
                }

                // Action 1 updates existing lines. It marks a row when its Num_Activo already
                // belongs to the same company under a different contract, so one asset code cannot
                // be attached to two contracts. The uploaded code is matched with Num_Anterior, as
                // in the rest of the bulk load.
                if (pAccion == 1) 
                {
                    TJoin lJoin = new TJoin(TTipoJoin.Right, "Af_Activos", "B");
                    lJoin.Where(new TField("B", "id_empresa"), OperadoresFiltros.Igual, new TField("A", "id_empresa"))
                    .Where(new TField("B", "Contrato_Id"), OperadoresFiltros.Diferente, new TField("A", "Contrato_Id"))
                    .Where(new TField("B", "Num_Anterior"), OperadoresFiltros.Igual, new TField("A", "Num_Activo"));

                    TUpdate lUpdate = new TUpdate(_Transaccion.Conexion);
                    lUpdate.Table = pTabla;
                    // Error = 1 marks the row as failed, which excludes it from the later checks
                    // that filter on Error = 0.
                    lUpdate.SetValue("MsgError", new TConcat(new TValue("El código del Activo"), new TConcat(new TField("A", "Num_Activo"),
                        new TConcat(new TValue("ya existe en el detalle y está asociado al contrato"), new TConvertToString(new TField("B", "Contrato_id")), " "), " "), " "))
                    .SetValue("Error", new TValue(1));
                    lUpdate.From(new TFrom(pTabla, "A"))
                    .From(lJoin)
                    .Where(new TField("Error"), OperadoresFiltros.Igual, new TValue(0))
                    .Where(new TField("B", "Contrato_id"), OperadoresFiltros.Diferente, new TField("A", "Contrato_id"))
                    .Where(new TField("B", "Num_Anterior"), OperadoresFiltros.Igual, new TField("A", "Num_Activo"));
                    if (!lUpdate.Execute())
                    {
                        throw new Exception(lUpdate.MSG_Error);
                    }

                }

                // The checks run in a fixed order: class, tipo, subtipo, area, departamento, then
                // responsable. The class check has no Error filter, so it can overwrite a message
                // set by the contract check above. Each later check skips rows already marked, so
                // a row keeps the message of the first of those checks that it fails.
                TUpdate lUpd = new TUpdate(_Transaccion.Conexion);

                // Each lookup is a LEFT join on description text, so a row with no match keeps
                // NULL in the catalog column, and the IS NULL filter turns that into an error. A
                // Clase value must equal a des_clase of the same id_empresa.
                TJoin lJclase = new TJoin(TTipoJoin.Left, "af_clases", "C");
                lJclase.Where(new TField("T", "id_empresa"), OperadoresFiltros.Igual, new TField("C", "id_empresa"))
                .Where(new TField("T", "Clase"), OperadoresFiltros.Igual, new TField("C", "des_clase"));
                lUpd.Table = pTabla;
                lUpd.SetValue("MsgError", new TConcat(new TValue("La clase indicada para el código del Activo"), new TConcat(new TField("T", "Num_Activo"), new TValue("no es válida"), " "), " "))
                .SetValue("Error", new TValue(1));
                lUpd.From(new TFrom(pTabla, "T"))
                .From(lJclase)
                    .Where(new TField("C", "des_clase"), OperadoresFiltros.Is, null);
                if (!lUpd.Execute())
                {
                    throw new Exception(lUpd.MSG_Error);
                }

                // lUpd is reused for every check, and Clear runs before each new statement is
                // built on it.
                lUpd.Clear();
                TJoin lJTipo = new TJoin(TTipoJoin.Left, "af_tipos", "TI");
                lJTipo.Where(new TField("TI", "Id_Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("TI", "Des_Tipo"), OperadoresFiltros.Igual, new TField("T", "Tipo"));
                lUpd.Table = pTabla;
                lUpd.SetValue("MsgError", new TConcat(new TValue("El tipo indicado para el código del Activo"), new TConcat(new TField("T", "Num_Activo"), new TValue("no es válido"), " "), " "))
                .SetValue("Error", new TValue(1));
                lUpd.From(new TFrom(pTabla, "T"))
                .From(lJTipo)
                    .Where(new TField("TI", "Des_Tipo"), OperadoresFiltros.Is, null)
                    .Where(new TField("T", "Error"), OperadoresFiltros.Igual, new TValue(0));
                if (!lUpd.Execute())
                {
                    throw new Exception(lUpd.MSG_Error);
                }

                lUpd.Clear();
                TJoin lJSubTipo = new TJoin(TTipoJoin.Left, "AF_Sub_Tipos", "S");
                lJSubTipo.Where(new TField("S", "id_empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("S", "des_subtipo"), OperadoresFiltros.Igual, new TField("T", "Subtipo"));
                lUpd.Table = pTabla;
                lUpd.SetValue("MsgError", new TConcat(new TValue("El subtitpo indicado para el código del Activo"), new TConcat(new TField("T", "Num_Activo"), new TValue("no es válido"), " "), " "))
                .SetValue("Error", new TValue(1));
                lUpd.From(new TFrom(pTabla, "T"))
                .From(lJSubTipo)
                    .Where(new TField("s", "des_subtipo"), OperadoresFiltros.Is, null)
                    .Where(new TField("T", "Error"), OperadoresFiltros.Igual, new TValue(0));
                if (!lUpd.Execute())
                {
                    throw new Exception(lUpd.MSG_Error);
                }

                lUpd.Clear();
                // Areas are matched by Descripcion alone, with no company condition, unlike the
                // other lookups.
                TJoin lJarea = new TJoin(TTipoJoin.Left, "pl_areas", "AR");
                lJarea.Where(new TField("AR", "Descripcion"), OperadoresFiltros.Igual, new TField("T", "Area"));
                lUpd.Table = pTabla;
                lUpd.SetValue("MsgError", new TConcat(new TValue("El área indicada para el código del Activo"), new TConcat(new TField("T", "Num_Activo"), new TValue("no es válido"), " "), " "))
                .SetValue("Error", new TValue(1));
                lUpd.From(new TFrom(pTabla, "T"))
                .From(lJarea)
                    .Where(new TField("AR", "Descripcion"), OperadoresFiltros.Is, null)
                    .Where(new TField("T", "Error"), OperadoresFiltros.Igual, new TValue(0));
                if (!lUpd.Execute())
                {
                    throw new Exception(lUpd.MSG_Error);
                }

                lUpd.Clear();
                TJoin lJdepto = new TJoin(TTipoJoin.Left, "pl_departamentos", "D");
                lJdepto.Where(new TField("D", "Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("D", "Descripcion"), OperadoresFiltros.Igual, new TField("T", "Departamento"));
                lUpd.Table = pTabla;
                lUpd.SetValue("MsgError", new TConcat(new TValue("El departamento indicado para el código del Activo"), new TConcat(new TField("T", "Num_Activo"), new TValue("no es válido"), " "), " "))
                .SetValue("Error", new TValue(1));
                lUpd.From(new TFrom(pTabla, "T"))
                .From(lJdepto)
                    .Where(new TField("D", "Descripcion"), OperadoresFiltros.Is, null)
                    .Where(new TField("T", "Error"), OperadoresFiltros.Igual, new TValue(0));
                if (!lUpd.Execute())
                {
                    throw new Exception(lUpd.MSG_Error);
                }

                lUpd.Clear();
                // The employee must belong to the same company and have Estado 'A'. The uploaded
                // Responsable is compared with the trimmed Apellido1, Apellido2 and Nombre
                // concatenated with the " " argument, so Apellido1 Mora, Apellido2 Soto and Nombre
                // Ana match the text "Mora Soto Ana".
                TJoin lJresponsable = new TJoin(TTipoJoin.Left, "pl_empleados", "E");
                lJresponsable.Where(new TField("E", "Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("E", "Estado"), OperadoresFiltros.Igual, new TValue("A"))
                .Where(new TConcat(new TTrim(new TField("E", "Apellido1")), new TConcat(new TTrim(new TField("E", "Apellido2")), new TTrim(new TField("E", "Nombre")), " "), " "), OperadoresFiltros.Igual, new TField("T", "Responsable"));
                lUpd.Table = pTabla;
                lUpd.SetValue("MsgError", new TConcat(new TValue("El Responsable indicado para el código del Activo"), new TConcat(new TField("T", "Num_Activo"), new TValue("no es válido"), " "), " "))
                .SetValue("Error", new TValue(1));
                // A miss is detected through E.Nombre being NULL after the LEFT join.
                lUpd.From(new TFrom(pTabla, "T"))
                .From(lJresponsable)
                    .Where(new TField("E", "Nombre"), OperadoresFiltros.Is, null)
                    .Where(new TField("T", "Error"), OperadoresFiltros.Igual, new TValue(0));
                if (!lUpd.Execute())
                {
                    throw new Exception(lUpd.MSG_Error);
                }



                // Every column of each flagged row is read back, so the caller sees the uploaded
                // values next to MsgError.
                TQuery lQuery = new TQuery(_Transaccion.Conexion);
                lQuery.Selected(new TAsterisco());
                lQuery.From(new TFrom(pTabla, "T"));
                lQuery.Where(new TField("MsgError"), OperadoresFiltros.Diferente, new TValue(""));
                if (lQuery.Open())
                {
                    // _Eof is cleared together with the new table so the base class treats _Data
                    // as holding a result.
                    base._Eof = false;
                    lQuery.Data.TableName = "Errores";
                    // The caller finds the invalid rows in _Data under the table name "Errores".
                    // An empty table means every row passed. The table of an earlier load on this
                    // manager gives way to this one.
                    if (base._Data.Tables.Contains("Errores"))
                        base._Data.Tables.Remove("Errores");
                    base._Data.Tables.Add(lQuery.Data);
                }
                else
                {
                    throw new Exception(lQuery.MSG_Error);
                }

                // True means the checks ran, not that the data is valid; the row count of
                // "Errores" decides that.
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the single-row methods, the bulk steps set MsgError without calling
                // Metodos.Save_Msg.
                base.MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Deletes from the work table the uploaded rows whose Num_Activo already matches a
        /// Num_Anterior in AF_Activos for the same company and contract, limited to the Cols
        /// company and contract. It runs after Update_Masivo has refreshed those lines, so
        /// Insert_Masivo then adds only the rows that are new.
        /// </summary>
        private bool Delete_Masivo_En_Temporal(string pTabla)
        {
            try
            {
                TJoin lJoin = new TJoin(TTipoJoin.Right, "Af_Activos", "B");
                lJoin.Where(new TField("B", "id_empresa"), OperadoresFiltros.Igual, new TField("A", "id_empresa"))
                    .Where(new TField("B", "Contrato_id"), OperadoresFiltros.Igual, new TField("A", "Contrato_id"))
                    .Where(new TField("B", "Num_Anterior"), OperadoresFiltros.Igual, new TField("A", "Num_Activo"));
                TDelete lDelete = new TDelete(_Transaccion.Conexion);
                lDelete.Table = pTabla;
                lDelete.From(new TFrom(pTabla, "A"))
                .From(lJoin)
                .Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TValue(Cols.id_empresa))
                .Where(new TField("A", "Contrato_id"), OperadoresFiltros.Igual, new TValue(Cols.Contrato_id));

                if (!lDelete.Execute())
                {
                    throw new Exception(lDelete.MSG_Error);
                }
                return true;
            }
            catch (Exception ex)
            {
                MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Deletes every AF_Activos line of the Cols company and contract. Action 0 runs it just
        /// before Insert_Masivo, so the upload replaces the contract's lines completely. It runs
        /// inside the transaction opened by Validacion_Masiva, so a failed insert rolls the delete
        /// back as well.
        /// </summary>
        private bool Delete_Masivo()
        {
            try
            {

                TDelete lDelete = new TDelete(_Transaccion.Conexion);
                lDelete.Table = "Af_Activos";
                lDelete.Where(new TField("id_empresa"), OperadoresFiltros.Igual, new TValue(Cols.id_empresa))
                .Where(new TField("Contrato_id"), OperadoresFiltros.Igual, new TValue(Cols.Contrato_id));
                if (lDelete.Execute())
                {
                    return true;
                }
                else
                {
                    MsgError = "Delete_Masivo: " + lDelete.MSG_Error;
                    return false;
                }
            }
            catch (Exception ex)
            {
                MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Copies every row left in the work table into AF_Activos with one insert-from-select.
        /// Catalog ids replace the uploaded descriptions, and the contract supplies proveedor,
        /// moneda and tipo. Depreciation fields get fixed starting values: valor_actual 0,
        /// Valor_Rescate 1, Tipo_Deprecia, Tiempo_Deprecia and Tiempo_Restante 0, and estado "A".
        /// </summary>
        private bool Insert_Masivo(string pTabla)
        {
            try
            {
                // _Next is MAX(Num_Activo)+1, and each row adds row_number(), which starts at 1.
                // With a maximum of 57, _Next is 58 and three uploaded rows get 59, 60 and 61.
                int _Next = this.GetNext_Identity();
                TJoin lJclase = new TJoin(TTipoJoin.Left, "af_clases", "C");
                lJclase.Where(new TField("T", "id_empresa"), OperadoresFiltros.Igual, new TField("C", "id_empresa"))
                    .Where(new TField("T", "Clase"), OperadoresFiltros.Igual, new TField("C", "des_clase"));

                TJoin lJTipo = new TJoin(TTipoJoin.Left, "af_tipos", "TI");
                lJTipo.Where(new TField("TI", "Id_Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("TI", "Des_Tipo"), OperadoresFiltros.Igual, new TField("T", "Tipo"));

                TJoin lJSubTipo = new TJoin(TTipoJoin.Left, "AF_Sub_Tipos", "S");
                lJSubTipo.Where(new TField("S", "id_empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("S", "des_subtipo"), OperadoresFiltros.Igual, new TField("T", "Subtipo"));

                TJoin lJArea = new TJoin(TTipoJoin.Left, "pl_areas", "AR");
                lJArea.Where(new TField("AR", "Descripcion"), OperadoresFiltros.Igual, new TField("T", "Area"));

                TJoin lJDepto = new TJoin(TTipoJoin.Left, "pl_departamentos", "D");
                lJDepto.Where(new TField("D", "Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("D", "Descripcion"), OperadoresFiltros.Igual, new TField("T", "Departamento"));

                // The contract and employee joins are LEFT joins like the catalog lookups, so the
                // lines come from the uploaded rows alone.
                TJoin lJContrato = new TJoin(TTipoJoin.Left, "AF_Contratos", "CT");
                lJContrato.Where(new TField("CT", "Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                    .Where(new TField("CT", "Contrato_id"), OperadoresFiltros.Igual, new TField("T", "Contrato_id"));

                TJoin lJemple = new TJoin(TTipoJoin.Left, "PL_Empleados", "E");
                lJemple.Where(new TField("E", "Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                    .Where(new TConcat(new TTrim(new TField("E", "Apellido1")), new TConcat(new TTrim(new TField("E", "Apellido2")), new TTrim(new TField("E", "Nombre")), " "), " "), OperadoresFiltros.Igual, new TField("T", "Responsable"));



                // Source query read as TMP by the insert; its aliases (id_area, id_depto,
                // id_proveedor, moneda, responsable) are the names the Into calls below use.
                TQuery lQry = new TQuery(_Transaccion.Conexion);
                lQry.Selected(new TField("T", "Num_Activo"));
                lQry.Selected(new TField("T", "id_empresa"));
                lQry.Selected(new TField("C", "id_clase"));
                lQry.Selected(new TField("TI", "id_tipo"));
                lQry.Selected(new TField("S", "id_sub_tipo"));
                lQry.Selected(new TField("T", "Descripcion"));
                lQry.Selected(new TField("AR", "id", "id_area"));
                lQry.Selected(new TField("D", "id", "id_depto"));
                lQry.Selected(new TField("CT", "Arrendante_id", "id_proveedor"));
                lQry.Selected(new TField("T", "Marca"));
                lQry.Selected(new TField("T", "Modelo"));
                lQry.Selected(new TField("T", "Serie"));
                lQry.Selected(new TField("T", "fecha_compra"));
                lQry.Selected(new TField("CT", "Moneda", "moneda"));
                lQry.Selected(new TField("T", "valor_compra"));
                lQry.Selected(new TValue("A", "estado"));
                lQry.Selected(new TField("T", "observacion"));
                // The stored responsable is built as Nombre, Apellido1, Apellido2, the reverse of
                // the order used to match it, so an upload of "Mora Soto Ana" is stored as "Ana
                // Mora Soto".
                lQry.Selected(new TConcat(new TConcat(new TTrim(new TField("E", "Nombre")), new TTrim(new TField("E", "Apellido1")), " "), new TTrim(new TField("E", "Apellido2")), "responsable", " "));
                lQry.Selected(new TField("T", "Contrato_id"));
                lQry.Selected(new TField("CT", "Tipo"));
                // Empleado is the employee id written to id_responsable.
                lQry.Selected(new TField("E", "Empleado"));

                lQry.From(new TFrom(pTabla, "T"));
                lQry.From(lJclase);
                lQry.From(lJTipo);
                lQry.From(lJSubTipo);
                lQry.From(lJArea);
                lQry.From(lJDepto);
                lQry.From(lJContrato);
                lQry.From(lJemple);

                TInsert lInsert = new TInsert(_Transaccion.Conexion);
                lInsert.Table = "Af_Activos";
                // id_empresa comes from Cols, the first uploaded row, while Contrato_id comes from
                // each row. The original asset code is kept as Num_Anterior, which Update_Masivo
                // and Delete_Masivo_En_Temporal later match on. The date columns pass through
                // CONVERT style 112, which is yyyymmdd, and fecha_ult_dep is fecha_compra moved
                // back one month with DATEADD before that conversion.
                lInsert.Into("id_empresa", new TValue(Cols.id_empresa))
                    .Into("Num_Activo", new TField("", "row_number() over (order by id_empresa) + " + _Next.ToString()))
                    .Into("Num_Anterior", new TField("TMP", "Num_Activo"))
                    .Into("id_clase", new TField("TMP", "id_clase"))
                    .Into("id_tipo", new TField("TMP", "id_tipo"))
                    .Into("id_sub_tipo", new TField("TMP", "id_sub_tipo"))
                    .Into("Descripcion", new TField("TMP", "Descripcion"))
                    .Into("id_area", new TField("TMP", "id_area"))
                    .Into("id_departamento", new TField("TMP", "id_depto"))
                    .Into("Marca", new TField("TMP", "Marca"))
                    .Into("Modelo", new TField("TMP", "Modelo"))
                    .Into("Serie", new TField("TMP", "Serie"))
                    .Into("moneda", new TField("TMP", "moneda"))
                    .Into("fecha_compra", new TConvertToString(new TField("TMP", "fecha_compra"), "112", "fecha_compra"))
                    .Into("val_compra_moneda", new TField("TMP", "valor_compra"))
                    .Into("valor_compra", new TField("TMP", "valor_compra"))
                    .Into("valor_actual", new TValue(0))
                    .Into("estado", new TValue("A"))
                    .Into("observacion", new TField("TMP", "observacion"))
                    .Into("responsable", new TField("TMP", "responsable"))
                    .Into("Contrato_id", new TField("TMP", "Contrato_id"))
                    .Into("Contrato_tipo", new TField("TMP", "Tipo"))
                    .Into("Tipo_Deprecia", new TValue(0))
                    .Into("Tiempo_Deprecia", new TValue(0))
                    .Into("Tiempo_Restante", new TValue(0))
                    .Into("Valor_Rescate", new TValue(1))
                    .Into("Num_Factura", new TValue(""))
                    .Into("fecha_ini_dep", new TConvertToString(new TField("TMP", "fecha_compra"), "112", "fecha_compra"))
                    .Into("fecha_ult_dep", new TConvertToString(new TDateADD(new TField("TMP", "fecha_compra"), new TValue(-1), PartOfDate.Month, ""), "112", "fecha_compra"))
                    .Into("fecha_ult_reva", new TConvertToString(new TField("TMP", "fecha_compra"), "112", "fecha_compra"))
                    .Into("Quien_Creo", new TValue(Cols.Quien_Creo))
                    .Into("Fecha_Creo", new TGetDate())
                    .Into("Usuario_Modifica", new TValue(Cols.Quien_Creo))
                    .Into("Usuario_Fecha_Actualiza", new TGetDate())
                    .Into("id_responsable", new TField("TMP", "Empleado"))
                    .Into("id_proveedor", new TField("TMP", "id_proveedor"));

                // The whole SELECT is nested as derived table TMP, so one statement inserts all
                // rows and numbers them in the same pass.
                lInsert.From(new TFrom(lQry, "TMP"));
                if (lInsert.Execute())
                {
                    return true;
                }
                else
                {
                    MsgError = "Insert_Masivo: " + lInsert.MSG_Error;
                    return false;
                }

            }
            catch (Exception ex)
            {
                MsgError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Updates the AF_Activos lines whose Num_Anterior equals an uploaded Num_Activo, within
        /// the Cols company and contract, from the work-table values and catalog ids. valor_actual
        /// and val_compra_moneda both take the uploaded Valor_Compra. valor_compra, fecha_compra,
        /// moneda and the depreciation dates are not among the columns set, so they keep their
        /// stored values.
        /// </summary>
        private bool Update_Masivo(string pTabla)
        {
            try
            {
                TJoin lJclase = new TJoin(TTipoJoin.Left, "af_clases", "C");
                lJclase.Where(new TField("T", "id_empresa"), OperadoresFiltros.Igual, new TField("C", "id_empresa"))
                    .Where(new TField("T", "Clase"), OperadoresFiltros.Igual, new TField("C", "des_clase"));

                TJoin lJTipo = new TJoin(TTipoJoin.Left, "af_tipos", "TI");
                lJTipo.Where(new TField("TI", "Id_Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("TI", "Des_Tipo"), OperadoresFiltros.Igual, new TField("T", "Tipo"));

                TJoin lJSubTipo = new TJoin(TTipoJoin.Left, "AF_Sub_Tipos", "S");
                lJSubTipo.Where(new TField("S", "id_empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("S", "des_subtipo"), OperadoresFiltros.Igual, new TField("T", "Subtipo"));

                TJoin lJArea = new TJoin(TTipoJoin.Left, "pl_areas", "AR");
                lJArea.Where(new TField("AR", "Descripcion"), OperadoresFiltros.Igual, new TField("T", "Area"));

                TJoin lJDepto = new TJoin(TTipoJoin.Left, "pl_departamentos", "D");
                lJDepto.Where(new TField("D", "Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                .Where(new TField("D", "Descripcion"), OperadoresFiltros.Igual, new TField("T", "Departamento"));

                // Here the contract and employee lookups are RIGHT joins, unlike the LEFT joins in
                // Insert_Masivo.
                TJoin lJContrato = new TJoin(TTipoJoin.Right, "AF_Contratos", "CT");
                lJContrato.Where(new TField("CT", "Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                    .Where(new TField("CT", "Contrato_id"), OperadoresFiltros.Igual, new TField("T", "Contrato_id"));

                TJoin lJemple = new TJoin(TTipoJoin.Right, "PL_Empleados", "E");
                lJemple.Where(new TField("E", "Empresa"), OperadoresFiltros.Igual, new TField("T", "id_empresa"))
                    .Where(new TConcat(new TTrim(new TField("E", "Apellido1")), new TConcat(new TTrim(new TField("E", "Apellido2")), new TTrim(new TField("E", "Nombre")), " "), " "), OperadoresFiltros.Igual, new TField("T", "Responsable"));




                TUpdate lUpdate = new TUpdate(_Transaccion.Conexion);
                lUpdate.Table = "AF_Activos";
                lUpdate.SetValue("Num_Anterior", new TField("T", "Num_Activo"))
                    .SetValue("id_clase", new TField("C", "id_clase"))
                    .SetValue("id_tipo", new TField("TI", "id_tipo"))
                    .SetValue("id_sub_tipo", new TField("S", "id_sub_tipo"))
                    .SetValue("Descripcion", new TField("T", "Descripcion"))
                    .SetValue("id_area", new TField("AR", "id"))
                    .SetValue("id_departamento", new TField("D", "id"))
                    .SetValue("Marca", new TField("T", "Marca"))
                    .SetValue("Modelo", new TField("T", "Modelo"))
                    .SetValue("Serie", new TField("T", "Serie"))
                    .SetValue("val_compra_moneda", new TField("T", "Valor_Compra"))
                    .SetValue("valor_actual", new TField("T", "Valor_Compra"))
                    .SetValue("observacion", new TField("T", "observacion"))
                    .SetValue("responsable", new TField("T", "responsable"))
                    .SetValue("id_proveedor", new TField("CT", "Arrendante_id"))
                    .SetValue("Quien_Modifico", new TValue(Cols.Quien_Modifico))
                    .SetValue("Fecha_Modifico", new TGetDate())
                    .SetValue("Usuario_Modifica", new TValue(Cols.Quien_Modifico))
                    .SetValue("Usuario_Fecha_Actualiza", new TGetDate())
                    .SetValue("id_responsable", new TField("E", "Empleado"));

                lUpdate.From(new TFrom("AF_Activos", "A"))
                    .From(new TFrom(pTabla, "T"));
                lUpdate.From(lJclase);
                lUpdate.From(lJTipo);
                lUpdate.From(lJSubTipo);
                lUpdate.From(lJArea);
                lUpdate.From(lJDepto);
                lUpdate.From(lJContrato);
                lUpdate.From(lJemple);

                // The first three conditions tie each work-table row to its stored line. The last
                // two limit the update to the company and contract of the first uploaded row.
                lUpdate.Where(new TField("T", "id_empresa"), OperadoresFiltros.Igual, new TField("A", "id_empresa"))
                    .Where(new TField("T", "Contrato_id"), OperadoresFiltros.Igual, new TField("A", "Contrato_id"))
                    .Where(new TField("T", "Num_Activo"), OperadoresFiltros.Igual, new TField("A", "Num_Anterior"))
                    .Where(new TField("T", "id_empresa"), OperadoresFiltros.Igual, new TValue(Cols.id_empresa))
                    .Where(new TField("T", "Contrato_id"), OperadoresFiltros.Igual, new TValue(Cols.Contrato_id));

                if (lUpdate.Execute())
                {
                    return true;
                }
                else
                {
                    MsgError = "Select_Update_Masivo: " + lUpdate.MSG_Error;
                    return false;
                }
            }
            catch (Exception ex)
            {
                MsgError = ex.Message;
                return false;
            }
        }

        #endregion
        #region << -= Funciones Generales =- >>
        /// <summary>
        /// Public entry for a bulk load of contract lines. Action 0 replaces all lines of the
        /// contract. Any other value updates lines whose code already exists and inserts the rest,
        /// and it also runs the extra duplicate-contract check. A return of false comes with
        /// MsgError. A return of true with rows in _Data's "Errores" means nothing was written. A
        /// return of true with an empty "Errores" means the writes were committed.
        /// </summary>
        public bool Validacion_Masiva(System.Data.DataSet pDsContratos, int pAccion, string pUsuario)
        {
            bool lResult = false;
            string _Tabla = string.Empty;
            try
            {

                // The first row sets the scope of the whole load: deletes, updates and the new
                // lines' id_empresa all use these values. Field<int> throws when the value is
                // DBNull or not an int, and an empty table makes Rows[0] throw. Both cases land in
                // the catch.
                Cols.id_empresa = pDsContratos.Tables[0].Rows[0].Field<int>("id_empresa");
                Cols.Contrato_id = pDsContratos.Tables[0].Rows[0].Field<int>("Contrato_id");
                // The same user is written as creator of inserted lines and as modifier of updated
                // ones.
                Cols.Quien_Creo = pUsuario;
                Cols.Quien_Modifico = pUsuario;


                // Each load has a work table of its own, so loads that run at the same time
                // neither collide on its name nor drop each other's.
                _Tabla = "Temp_Contrato_Detalle_" + Guid.NewGuid().ToString("N");
                // A failed check still drops the work table, since it was created on its own
                // connection and no rollback removes it.
                if (!Validacion_Errores_Masiva(pDsContratos, _Tabla, pAccion))
                {
                    EliminarTablaTemporal(_Tabla);
                    return false;
                }

                // When at least one row is flagged, the work table is dropped and the method
                // returns true without touching AF_Activos. MsgError is emptied so the caller
                // reads the result from "Errores" alone.
                if (base._Data.Tables.Contains("Errores"))
                {
                    base.MsgError = string.Empty;
                    if (base._Data.Tables["Errores"].Rows.Count > 0)
                    {
                        EliminarTablaTemporal(_Tabla);
                        return true;
                    }
                }

                // The transaction starts only after validation, so the work table and the bulk
                // copy are outside it and rollback affects only AF_Activos.
                base._Transaccion.BeginTransaction();

                // In the other branch the order matters: Update_Masivo must run before
                // Delete_Masivo_En_Temporal, which then removes exactly the rows just updated.
                // Insert_Masivo runs last, so it adds only the new codes and no line is
                // duplicated.
                if (pAccion == 0)
                {
                    if (!Delete_Masivo())
                    {
                        // Each step puts its error in MsgError; throwing it sends control to the
                        // catch, which rolls back everything written in this transaction.
                        throw new Exception(base.MsgError);
                    }
                    if (!Insert_Masivo(_Tabla))
                    {
                        throw new Exception(base.MsgError);
                    }
                    
                }
                else 
                {

                    if (!Update_Masivo(_Tabla))
                    {
                        throw new Exception(base.MsgError);
                    }
                    if (!Delete_Masivo_En_Temporal(_Tabla))
                    {
                        throw new Exception(base.MsgError);
                    }
                    if (!Insert_Masivo(_Tabla))
                    {
                        throw new Exception(base.MsgError);
                    }
                }

                // lResult is set before Commit, and the catch sets it back to false if Commit
                // throws.
                lResult = true;
                base._Transaccion.Commit();

                try
                {
                    // The work table is dropped only after the commit, on a separate connection.
                    EliminarTablaTemporal(_Tabla);
                }
                catch(Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            catch (Exception ex)
            {
                lResult = false;
                // Rollback undoes the AF_Activos deletes, updates and inserts, while the work
                // table is dropped separately on the next line.
                base._Transaccion.RollBack();
                EliminarTablaTemporal(_Tabla);
                base.MsgError = ex.Message;
            }
            return lResult;
        }
        /// <summary>
        /// Drops the named table if sys.objects lists an object with that name. The existence check
        /// takes the name as a parameter, and the DROP uses the quoted name. It runs on a new
        /// connection outside _Transaccion and has no catch, so any error goes to the caller.
        /// </summary>
        private void EliminarTablaTemporal(string _Tabla)
        {
            using (SqlConnection myConnection = new SqlConnection(_Transaccion.Conexion.StringDeConexion))
            {
                SqlCommand myCommand = new SqlCommand("If Exists(Select 1 From sys.objects Where Name = @Tabla) Begin Drop Table " + new SqlCommandBuilder().QuoteIdentifier(_Tabla) + " End", myConnection);
                myCommand.Parameters.AddWithValue("@Tabla", _Tabla);
                myCommand.Connection.Open();
                myCommand.ExecuteNonQuery();
            }
        }

        #endregion
        /// <summary>
        /// Returns MAX(Num_Activo)+1 over all of AF_Activos, across every company. MAX over an
        /// empty table gives NULL, which Field&lt;int?&gt; reads as null, so the result is 0+1 = 1.
        /// Any failure returns 0, with MsgError set and the message logged.
        /// </summary>
        private int GetNext_Identity()
        {
            try
            {
                TQuery lQry = new TQuery(_Transaccion.Conexion);
                lQry.Selected(new TMax(new TField("A", "Num_Activo"), "Num_Activo"));
                lQry.From(new TFrom("AF_Activos", "A"));


                if (lQry.Open())
                {
                    if (lQry.RowCount > 0)
                    {
                        // With a stored maximum of 57 the method returns 58.
                        return (lQry.Data.Rows[0].Field<int?>("Num_Activo") ?? 0) + 1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    Metodos.Save_Msg(this, lQry.MSG_Error, "GetNext_Identity");
                    MsgError = lQry.MSG_Error;
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Metodos.Save_Msg(this, ex.Message, "GetNext_Identity");
                MsgError = ex.Message;
                return 0;
            }
        }
    }
}
