namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A supplier of cxp_proveedores.
    /// </summary>
    public class TREG_Proveedores
    {
        public int ID { get; set; }
        public int Empresa { get; set; }
        public string Nombre { get; set; }
        public string Cedula { get; set; }
    }
}
