namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A department of PL_Departamentos.
    /// </summary>
    public class TREG_DepartamentoActivo
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Area { get; set; }
        public string Descripcion { get; set; }
    }
}
