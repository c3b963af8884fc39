/*
 * A behaviour-free record of one asset row. Every member is an auto-property with a public getter
 * and setter, so whatever reads the data fills it member by member, and nothing here checks,
 * converts or derives a value.
 */
using System;

namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A fixed asset of AF_Activos with the descriptions of its department, area, class, type and subtype.
    /// </summary>
    public class TREG_ActivosFijos
    {
        /// <summary>
        /// Num_Activo is a plain int, so an unset key reads 0 rather than null, unlike the nullable
        /// ids that follow.
        /// </summary>
        public int Num_Activo { get; set; }
        public string Num_Anterior { get; set; }
        public int? id_empresa { get; set; }
        public int? id_clase { get; set; }
        public int? id_tipo { get; set; }
        public int? id_sub_tipo { get; set; }
        public string Descripcion { get; set; }
        public int? id_departamento { get; set; }
        /// <summary>
        /// A bool? keeps three states: null, meaning not given, is distinct from false.
        /// </summary>
        public bool? Deprecia { get; set; }
        public int? Tipo_Deprecia { get; set; }
        public int? Tiempo_Deprecia { get; set; }
        public int? Tiempo_Restante { get; set; }
        /// <summary>
        /// Unlike the other amounts, Valor_Rescate is a non-nullable double and reads 0 when never
        /// set.
        /// </summary>
        public double Valor_Rescate { get; set; }
        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string Serie { get; set; }
        public int? icono { get; set; }
        public string Num_Factura { get; set; }
        public int? tipo_pago { get; set; }
        /// <summary>
        /// These dates are nullable here, while TREG_Contratos_Detalle keeps the same fields as
        /// DateTime, where an unset date reads DateTime.MinValue.
        /// </summary>
        public DateTime? fecha_compra { get; set; }
        public DateTime? Fecha_Venc_Pago { get; set; }
        public DateTime? fecha_ini_dep { get; set; }
        public DateTime? fecha_ult_dep { get; set; }
        public DateTime? fecha_ult_reva { get; set; }
        public DateTime? Fecha_Vent_Liq { get; set; }
        public int? moneda { get; set; }
        /// <summary>
        /// Nothing here relates moneda, val_compra_moneda and valor_compra; each amount is set on
        /// its own.
        /// </summary>
        public double? val_compra_moneda { get; set; }
        public double? valor_compra { get; set; }
        public double? valor_actual { get; set; }
        public double? Valor_Vent_Liq { get; set; }
        public double? Dep_Acumulada { get; set; }
        public double? Dep_Mensual { get; set; }
        public string estado { get; set; }
        public string observacion { get; set; }
        public int? id_prov_ctaBanc { get; set; }
        public string proveedor { get; set; }
        public string responsable { get; set; }
        public string Responsable_ant { get; set; }
        public bool Enviado_Interfaz { get; set; }
        public string Quien_Creo { get; set; }
        public DateTime? Fecha_Creo { get; set; }
        public string Quien_Modifico { get; set; }
        public DateTime? Fecha_Modifico { get; set; }
        public DateTime? FechaCierre { get; set; }
        public int? AsientoConta { get; set; }
        public string Usuario_Modifica { get; set; }
        public DateTime? Usuario_Fecha_Actualiza { get; set; }
        public int? Orden_id { get; set; }
        public int? Contrato_id { get; set; }
        /// <summary>
        /// The description strings are plain copies: changing id_departamento, id_clase, id_tipo or
        /// id_sub_tipo does not update them, and AreaDescripcion has no area id beside it in this
        /// class.
        /// </summary>
        public string DepDescripcion { get; set; }
        public string AreaDescripcion { get; set; }
        public string ClaseDescripcion { get; set; }
        public string TipoDescripcion { get; set; }
        public string SubTipoDescripcion { get; set; }
    }
}
