/*
 * Reads companies from the Empresas table through TQuery and returns them as new
 * TRegEmpresasActivos objects. These methods never change Cols or ColsList after the constructor
 * sets them. Empresa_Lista builds its list with LINQ, while ListKey and Consultar_X_Cedula copy
 * one row into the inherited _Data before mapping it. None of the methods catch exceptions. A miss
 * returns an empty record or list rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;

namespace WELVAVEX.ActivosFijos
{
    public class TEmpresasActivos : TManagerTable
    {
        #region Propiedades/Campos
        public TRegEmpresasActivos Cols { get; set; }
        public List<TRegEmpresasActivos> ColsList { get; set; }
        #endregion

        #region Constructores

        public TEmpresasActivos(Acceso_Generico pConexion) : base(pConexion)
        {
            Cols = new TRegEmpresasActivos();
            ColsList = new List<TRegEmpresasActivos>();
            MsgError = "";
        }
        #endregion
         
        /// <summary>
        /// Adds no WHERE condition, so every row of Empresas is mapped. The result is an empty list
        /// when the query returns nothing or fails, and only a failure sets MsgError.
        /// </summary>
        public List<TRegEmpresasActivos> Empresa_Lista(ParamFilter Param)
        {
            List<TRegEmpresasActivos> ret= new List<TRegEmpresasActivos>();
            TQuery Qry = new TQuery(_Transaccion.Conexion);
            //-SELECT
            Qry.Selected(new TField("A", "ID"));
            Qry.Selected(new TField("A", "Nombre"));
            Qry.Selected(new TField("A", "Cedula_Juridica"));
            Qry.Selected(new TField("A", "Telefono"));
            Qry.Selected(new TField("A", "Fax"));
            Qry.Selected(new TField("A", "Direccion"));
            Qry.Selected(new TField("A", "EMail"));
            //-FROM
            Qry.From(new TFrom("Empresas", "A", true));
            if (Qry.Open())
            {
                if (Qry.RowCount > 0)
                {
                    // Field maps a DBNull text column to null. Fax is selected but not mapped.
                    ret = (from D in Qry.Data.AsEnumerable()
                               select new TRegEmpresasActivos()
                               {
                                   // Lowercase names such as "Id" and "Cedula_juridica" still find
                                   // the selected ID and Cedula_Juridica columns because DataRow
                                   // lookup ignores case. A null ID makes Field<int> throw out of
                                   // the method.
                                   Id = D.Field<int>("Id"),
                                   Nombre = D.Field<string>("Nombre"),
                                   Direccion = D.Field<string>("Direccion"),
                                   Cedula_juridica = D.Field<string>("Cedula_juridica"),
                                   Email = D.Field<string>("Email"),
                                   Telefono = D.Field<string>("Telefono")
                               }).ToList();
                }
            }
            else
            {
                Metodos.Save_Msg(this, Qry.MSG_Error, "Listar");
                MsgError = Qry.MSG_Error;
            }        
            return ret;
        }

        /// <summary>
        /// Returns the company whose ID equals pEmpresas. When nothing matches or the query fails,
        /// it returns a new empty record, and only the failure sets MsgError, so callers can tell
        /// the two apart only through that field.
        /// </summary>
        public TRegEmpresasActivos ListKey(int pEmpresas )
        {
            TRegEmpresasActivos ret = new TRegEmpresasActivos();
            TQuery Qry = new TQuery(_Transaccion.Conexion);
            //-SELECT
            Qry.Selected(new TField("A", "ID"));
            Qry.Selected(new TField("A", "Nombre"));
            Qry.Selected(new TField("A", "Cedula_Juridica"));
            Qry.Selected(new TField("A", "Telefono"));
            Qry.Selected(new TField("A", "Fax"));
            Qry.Selected(new TField("A", "Direccion"));
            Qry.Selected(new TField("A", "EMail"));
            //-FROM
            Qry.From(new TFrom("Empresas", "A", true));
            Qry.Where(new TField("A", "ID"), OperadoresFiltros.Igual, new TValue(pEmpresas));
            if (Qry.Open())
            {
                if (Qry.RowCount > 0)
                {
                    // _Data is cleared first, so Tables[0] is this result.
                    Clear();
                    _Data.Tables.Add(Qry.Data);
                    // Only the first row is read, so any later rows with the same ID are ignored.
                    DataRow Item = _Data.Tables[0].Rows[0];
                    TRegEmpresasActivos Reg = new TRegEmpresasActivos();
                    Reg.Id = Item.Field<int>("ID");
                    Reg.Nombre = Item.Field<string>("Nombre");
                    Reg.Cedula_juridica = Item.Field<string>("Cedula_Juridica");
                    Reg.Telefono = Item.Field<string>("Telefono");
                    Reg.Direccion = Item.Field<string>("Direccion");
                    Reg.Email = Item.Field<string>("EMail");
                    ret = Reg;                    
                }
            }
            else
            {
                Metodos.Save_Msg(this, Qry.MSG_Error, "Listar");
                MsgError = Qry.MSG_Error;
            }
            return ret;
        }


        /// <summary>
        /// Finds a company by Cedula_Juridica and reads at most one row because Top is 1. No order
        /// is set, so if the value is duplicated the database decides which row comes back.
        /// </summary>
        public TRegEmpresasActivos Consultar_X_Cedula(string pCedula)
        {
            TRegEmpresasActivos ret = new TRegEmpresasActivos();
            TQuery Qry = new TQuery(_Transaccion.Conexion){Top=1};
            //-SELECT
            Qry.Selected(new TField("A", "ID"));
            Qry.Selected(new TField("A", "Nombre"));
            Qry.Selected(new TField("A", "Cedula_Juridica"));
            Qry.Selected(new TField("A", "Telefono"));
            Qry.Selected(new TField("A", "Fax"));
            Qry.Selected(new TField("A", "Direccion"));
            Qry.Selected(new TField("A", "EMail"));
            //-FROM
            Qry.From(new TFrom("Empresas", "A", true));
            Qry.Where(new TField("A", "Cedula_Juridica"), OperadoresFiltros.Igual, new TValue(pCedula));
            if (Qry.Open())
            {
                if (Qry.RowCount > 0)
                {
                    // _Data is cleared first, so Tables[0] is this result.
                    Clear();
                    _Data.Tables.Add(Qry.Data);
                    DataRow Item = _Data.Tables[0].Rows[0];
                    ret = new TRegEmpresasActivos()
                    {
                        Id = Item.Field<int>("ID"),
                        Nombre = Item.Field<string>("Nombre"),
                        Cedula_juridica = Item.Field<string>("Cedula_Juridica"),
                        Telefono = Item.Field<string>("Telefono"),
                        Direccion = Item.Field<string>("Direccion"),
                        Email = Item.Field<string>("EMail")
                    };
                }
            }
            else
            {
                Metodos.Save_Msg(this, Qry.MSG_Error, "Consultar_X_Cedula");
                // Unlike the other methods, a failure is reported in the returned record's
                // MsgError, and this object's MsgError is left as it was.
                ret = new TRegEmpresasActivos()
                {
                    MsgError = Qry.MSG_Error
                };                
            }
            return ret;
        }
    }
}
