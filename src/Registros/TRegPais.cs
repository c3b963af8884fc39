namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A country; no file reads a member of it.
    /// </summary>
    public class TRegPais
    {
    }
}
