using System.Diagnostics;

namespace WELVAVEX.Mensajes
{
    /// <summary>
    /// Log of the table managers: each message goes to System.Diagnostics.Trace with the class and
    /// the method that reported it.
    /// </summary>
    public static class Metodos
    {
        public static void Save_Msg(object sender, string message, string method)
        {
            Trace.WriteLine(string.Format("{0}.{1}: {2}", sender == null ? "" : sender.GetType().Name, method, message));
        }
    }
}
