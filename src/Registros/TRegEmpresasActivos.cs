namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A company of Empresas; MsgError carries a failed lookup's message.
    /// </summary>
    public class TRegEmpresasActivos
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Cedula_juridica { get; set; }
        public string Telefono { get; set; }
        public string Direccion { get; set; }
        public string Email { get; set; }
        public string MsgError { get; set; }
    }
}
