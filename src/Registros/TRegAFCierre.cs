using System;

namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A month closing of AF_Cierre; Fecha is the first day of the latest closed month.
    /// </summary>
    public class TRegAFCierre
    {
        public int Empresa { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }
        public string Usuario { get; set; }
        public string Usuario_Modifica { get; set; }
        public DateTime Usuario_Fecha_Actualiza { get; set; }
        public DateTime Fecha { get; set; }
    }
}
