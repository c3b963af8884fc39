namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// Comparison of a WHERE or ON condition: Igual and IgualQue =, Diferente &lt;&gt;, Como, Encierra and Like LIKE, Is IS.
    /// </summary>
    public enum OperadoresFiltros
    {
        Igual, IgualQue, Diferente, Como, Encierra, Like, Is
    }
}
