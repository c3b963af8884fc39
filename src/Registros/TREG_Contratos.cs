/*
 * A plain record of one contract header and its lines; every member is a settable auto-property,
 * and nothing is computed here.
 */
using System;
using System.Collections.Generic;

namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A lease contract of AF_Contratos, with the names of its lessor, currency and responsible and its asset lines.
    /// </summary>
    public class TREG_Contratos
    {
        public int Empresa { get; set; }
        public int Contrato_id { get; set; }
        public string Numero_Contrato { get; set; }
        public string Tipo { get; set; }
        public string Estado_Contrato { get; set; }
        /// <summary>
        /// Non-nullable dates read DateTime.MinValue when never set.
        /// </summary>
        public DateTime Fecha_contrato { get; set; }
        public DateTime Fecha_vencimiento { get; set; }
        /// <summary>
        /// Amounts here are decimal, while the asset records keep theirs as double.
        /// </summary>
        public decimal Monto_Contrato { get; set; }
        public decimal Valor_residual { get; set; }
        public string Observacion { get; set; }
        public string Descripcion { get; set; }
        public string Ubicacion { get; set; }
        public string Usuario_crea { get; set; }
        public string Usuario_modifica { get; set; }
        public int Responsable_empleado { get; set; }
        public string Responsable_Nombre { get; set; }
        public int Arrendante_ID { get; set; }
        public string Arrendante_Nombre { get; set; }
        public int Moneda { get; set; }
        public string MonedaSimbolo { get; set; }
        /// <summary>
        /// Detalle starts null, not empty, so code that adds lines must first assign a list.
        /// </summary>
        public List<TREG_Contratos_Detalle> Detalle { get; set; }
    }
}
