namespace WELVAVEX.ActivosFijos
{
    /// <summary>
    /// A closing period; no file reads a member of it.
    /// </summary>
    public class TRegCierres
    {
    }
}
