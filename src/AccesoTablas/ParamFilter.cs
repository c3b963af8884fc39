/*
 * Carries the filter values a caller hands to the list calls. The example sets only Empresa and
 * NumContrato for GetFiles, which leaves the other properties at 0, null or false.
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// The filters a front end hands to the list calls.
    /// </summary>
    public class ParamFilter
    {
        public int Empresa { get; set; }
        public int Id { get; set; }
        public int Anno { get; set; }
        public int Mes { get; set; }
        public int NumContrato { get; set; }
        public int NumActivo { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Numero { get; set; }
        public string Usuario { get; set; }
        public string URLArchivo { get; set; }
        public bool SoloActivos { get; set; }
    }
}
