namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// An asset type of AF_Tipos.
    /// </summary>
    public class TREG_TipoActivo
    {
        public int Id_Empresa { get; set; }
        public int Id_Tipo { get; set; }
        public int Id_Clase { get; set; }
        public string Des_tipo { get; set; }
    }
}
