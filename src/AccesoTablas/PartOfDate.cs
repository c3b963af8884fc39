namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// Date part of TDateADD.
    /// </summary>
    public enum PartOfDate
    {
        Month
    }
}
