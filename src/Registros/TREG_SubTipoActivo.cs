namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// An asset subtype of AF_Sub_Tipos.
    /// </summary>
    public class TREG_SubTipoActivo
    {
        public int id_empresa { get; set; }
        public int id_sub_tipo { get; set; }
        public int id_tipo { get; set; }
        public string des_subtipo { get; set; }
    }
}
