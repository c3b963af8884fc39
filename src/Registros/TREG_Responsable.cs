namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// An employee of pl_empleados who can be responsible for assets.
    /// </summary>
    public class TREG_Responsable
    {
        public int Empresa { get; set; }
        public int Responsable_empleado { get; set; }
        public string Responsable_Nombre { get; set; }
        public string Nombre { get; set; }
        public string Apellido1 { get; set; }
        public string Apellido2 { get; set; }
    }
}
