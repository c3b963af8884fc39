namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A file link of a contract or of one of its assets, in AF_Activos_Imagenes.
    /// </summary>
    public class TRegContratoArchivos
    {
        public int Empresa { get; set; }
        public int Contrato_id { get; set; }
        public int Activo_id { get; set; }
        public string URL_Imagen { get; set; }
        public string Usuario_crea { get; set; }
        public string Usuario_modifica { get; set; }
    }
}
