namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// Kind of a TJoin: INNER, LEFT, RIGHT or FULL JOIN.
    /// </summary>
    public enum TTipoJoin
    {
        InnerJoin, Left, Right, Full
    }
}
