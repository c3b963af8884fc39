namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// An area of Pl_Areas.
    /// </summary>
    public class TREG_AreaActivo
    {
        public int Id { get; set; }
        public string Descripcion { get; set; }
    }
}
