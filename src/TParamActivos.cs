/*
 * Pairs a TManagerTable base with an empty Cols record and ColsList. It declares no queries, so
 * both keep their constructor values unless a caller assigns them. The class has internal access.
 */
using WELVAVEX.AccesoTablas;
using System.Collections.Generic;

namespace WELVAVEX.ActivosFijos
{
    class TParamActivos: TManagerTable
    {
        #region Propiedades/Campos
        public TRegParamActivos Cols { get; set; }
        public List<TRegParamActivos> ColsList { get; set; }
        #endregion

        #region Constructores

        public TParamActivos(Acceso_Generico pConexion) : base(pConexion)
        {
            Cols = new TRegParamActivos();
            ColsList = new List<TRegParamActivos>();
            MsgError = "";
        }
        #endregion


    }
}
