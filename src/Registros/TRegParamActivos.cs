namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// The module's parameters; no file reads a member of them.
    /// </summary>
    public class TRegParamActivos
    {
    }
}
