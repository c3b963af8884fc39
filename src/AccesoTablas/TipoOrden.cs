namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// Sort order of OrdenBy: the first three are ASC, Descendente is DESC.
    /// </summary>
    public enum TipoOrden
    {
        Ascendente, Ascending, Asc, Descendente
    }
}
