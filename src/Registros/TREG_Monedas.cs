/*
 * A plain settable record; EsBase reads false and the strings read null when never set.
 */
namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A currency of Monedas.
    /// </summary>
    public class TREG_Monedas
    {
        public int ID { get; set; }
        public int Empresa { get; set; }
        public string Nombre { get; set; }
        public string Nombre_Corto { get; set; }
        public string Descripcion { get; set; }
        public bool EsBase { get; set; }
    }
}
