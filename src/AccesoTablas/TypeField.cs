namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// Target type of TCast: Number is INT.
    /// </summary>
    public enum TypeField
    {
        Number
    }
}
