namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// An asset class of AF_Clases.
    /// </summary>
    public class TREG_Clase
    {
        public int id_empresa { get; set; }
        public int id_clase { get; set; }
        public string des_clase { get; set; }
    }
}
