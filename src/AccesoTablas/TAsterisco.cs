/*
 * Writes a bare * with no AS name and adds no parameters.
 */
namespace WELVAVEX.AccesoTablas
{
    /// <summary>
    /// * : every column.
    /// </summary>
    public class TAsterisco : TExpresion
    {
        public TAsterisco() : base("") { }

        protected override string Texto(TParametros pParametros)
        {
            return "*";
        }
    }
}
