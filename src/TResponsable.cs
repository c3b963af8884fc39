/*
 * Reads employees of one company from pl_empleados and maps each row to a TREG_Responsable,
 * building each query with TQuery on the base transaction's connection. Lista_Web returns a
 * filtered, ordered list directly. Listar loads the whole company into _Data and ColsList. ListKey
 * loads one employee into Cols, using keys the caller has already put in Cols. Listar and ListKey
 * catch exceptions and report through MsgError and Save_Msg, while Lista_Web has no try block.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;
using System;
using System.Collections.Generic;
using System.Data;

namespace WELVAVEX.ActivosFijos
{
	public class TResponsable : TManagerTable
	{
		/// <summary>
		/// ListKey reads Empresa and Responsable_empleado from here as its lookup key, so the
		/// caller must set them before that call.
		/// </summary>
		public TREG_Responsable Cols { get; set; }
		public List<TREG_Responsable> ColsList { get; set; }

		public TResponsable(Acceso_Generico pConexion) : base(pConexion)
		{
			this.Cols = new TREG_Responsable();
			this.ColsList = new List<TREG_Responsable>();
			this.MsgError = "";
		}

		/// <summary>
		/// Builds the list for the web front end. Rows go into a new ColsList, and that same list
		/// is returned, so the caller shares the instance held by this object.
		/// </summary>
		public List<TREG_Responsable> Lista_Web(ParamFilter pParam)
		{
			// Each call makes a new list, so a list returned by an earlier call is not changed by
			// this one.
			ColsList = new List<TREG_Responsable>();
			TQuery Query = new TQuery(this._Transaccion.Conexion);

			Query.Selected(new TField("A", "Empresa"));
			Query.Selected(new TField("A", "Empleado", "Responsable_empleado"));
			// The nested TConcat combines rtrim(Nombre) with rtrim(Apellido1), then that result
			// with rtrim(Apellido2), under the alias Responsable_Nombre that Record_Col reads.
			Query.Selected(new TConcat(new TConcat(new TField("", "rtrim(Nombre)"), new TField("", "rtrim(Apellido1)"), " "), new TField("", "rtrim(Apellido2)"), "Responsable_Nombre", " "));
			Query.Selected(new TField("A", "Nombre"));
			Query.Selected(new TField("A", "Apellido1"));
			Query.Selected(new TField("A", "Apellido2"));

			Query.From(new TFrom("pl_empleados", "A", true));

			Query.Where(new TField("A", "Empresa"), OperadoresFiltros.Igual, new TValue(pParam.Empresa));

			if (pParam.SoloActivos)
			{
				Query.Where(new TField("A", "Estado"), OperadoresFiltros.Igual, new TValue("A"));
			}

			// A null or empty Nombre adds no name filter, so the list then covers the whole
			// company, limited only by SoloActivos.
			if (!string.IsNullOrEmpty(pParam.Nombre))
			{
				Query.WhereOR(new TField("A", "Apellido1"), OperadoresFiltros.Like, new TConjunto(pParam.Nombre));
				Query.WhereOR(new TField("A", "Apellido2"), OperadoresFiltros.Like, new TConjunto(pParam.Nombre));
				Query.WhereOR(new TField("A", "Nombre"), OperadoresFiltros.Like, new TConjunto(pParam.Nombre));
			}

			Query.OrdenBy(new TField("A", "Empleado"), TipoOrden.Ascending);


			// If Open fails, the error is recorded here, and the caller gets an empty ColsList.
			if (Query.Open())
			{
				// Field<int> throws on a null Empresa or Responsable_empleado, and nothing in this
				// method catches it, so the exception reaches the caller.
				foreach (System.Data.DataRow Item in Query.Data.Rows)
				{
					ColsList.Add(Record_Col(Item));
				}
			}
			else
			{
				Mensajes.Metodos.Save_Msg(this, Query.MSG_Error, "Lista_Web");
				this.MsgError = Query.MSG_Error;
			}

			return ColsList;
		}

		/// <summary>
		/// Filters on the company alone and keeps the rows in _Data as well as in ColsList. It
		/// returns false with MsgError set when the query fails, returns no rows or throws.
		/// </summary>
		public bool Listar(ParamFilter pParam)
		{
			try
			{
				TQuery Query = new TQuery(this._Transaccion.Conexion);

				Query.Selected(new TField("A", "Empresa"));
				Query.Selected(new TField("A", "Empleado", "Responsable_empleado"));
				Query.Selected(new TField("A", "Nombre"));
				Query.Selected(new TField("A", "Apellido1"));
				Query.Selected(new TField("A", "Apellido2"));
				Query.Selected(new TConcat(new TConcat(new TField("", "rtrim(Nombre)"), new TField("", "rtrim(Apellido1)"), " "), new TField("", "rtrim(Apellido2)"), "Responsable_Nombre", " "));

				Query.From(new TFrom("pl_empleados", "A", true));
				Query.Where(new TField("A", "empresa"), OperadoresFiltros.Igual, new TValue(pParam.Empresa));
				Query.OrdenBy("A", "Empleado", TipoOrden.Ascending);


				if (Query.Open())
				{
					if (Query.RowCount > 0)
					{
						this._Eof = false;
						this.Clear();
						// Record_Load_List reads only _Data.Tables[0], so the rows it maps are
						// those of whichever table is first after this add.
						_Data.Tables.Add(Query.Data);
						Record_Load_List();
						return true;
					}
					else
					{
						// This empty case sets MsgError without calling Save_Msg, and ColsList
						// keeps whatever an earlier load left in it.
						this.MsgError = "No hay datos por mostrar";
						return false;
					}

				}
				else
				{
					Mensajes.Metodos.Save_Msg(this, Query.MSG_Error, "Listar");
					this.MsgError = Query.MSG_Error;
					return false;
				}
			}
			catch (Exception e)
			{
				Mensajes.Metodos.Save_Msg(this, e.Message, "Listar");
				this.MsgError = e.Message;
				return false;
			}

		}

		private void Record_Load_List()
		{
			ColsList = new List<TREG_Responsable>();
			foreach (System.Data.DataRow Item in this._Data.Tables[0].Rows)
			{
				ColsList.Add(Record_Col(Item));
			}
		}

		private void Record_Load()
		{
			this.Cols = Record_Col(this._Data.Tables[0].Rows[0]);
		}

		/// <summary>
		/// Each call stores a new record in Cols before returning it, so after a list load Cols is
		/// the last row mapped.
		/// </summary>
		private TREG_Responsable Record_Col(System.Data.DataRow pItem)
		{
			this.Cols = new TREG_Responsable();
			this.Cols.Responsable_empleado = pItem.Field<int>("Responsable_empleado");
			this.Cols.Responsable_Nombre = pItem.Field<string>("Responsable_Nombre");
			this.Cols.Empresa = pItem.Field<int>("Empresa");
			this.Cols.Nombre = pItem.Field<string>("Nombre");
			this.Cols.Apellido1 = pItem.Field<string>("Apellido1");
			this.Cols.Apellido2 = pItem.Field<string>("Apellido2");

			return this.Cols;
		}

		/// <summary>
		/// On success Cols is replaced by the fetched record. When no row matches, Cols keeps the
		/// caller's key values and MsgError is "No se encontró el registro".
		/// </summary>
		public bool ListKey()
		{
			try
			{
				TQuery Query = new TQuery(this._Transaccion.Conexion);

				Query.Selected(new TField("A", "Empresa"));
				Query.Selected(new TField("A", "Empleado", "Responsable_empleado"));
				Query.Selected(new TField("A", "Nombre"));
				Query.Selected(new TField("A", "Apellido1"));
				Query.Selected(new TField("A", "Apellido2"));
				Query.Selected(new TConcat(new TConcat(new TField("", "rtrim(Nombre)"), new TField("", "rtrim(Apellido1)"), " "), new TField("", "rtrim(Apellido2)"), "Responsable_Nombre", " "));

				Query.From(new TFrom("pl_empleados", "A", true));
				Query.Where(new TField("A", "empresa"), OperadoresFiltros.Igual, new TValue(this.Cols.Empresa));
				Query.Where(new TField("A", "empleado"), OperadoresFiltros.Igual, new TValue(this.Cols.Responsable_empleado));

				if (Query.Open())
				{
					if (Query.RowCount > 0)
					{
						this._Eof = false;
						this.Clear();
						_Data.Tables.Add(Query.Data);
						// Only Rows[0] is mapped, so any further matching rows are ignored.
						Record_Load();
						return true;
					}
					else
					{
						Mensajes.Metodos.Save_Msg(this, "No se encontró el registro", "ListKey");
						this.MsgError = "No se encontró el registro";
						return false;
					}

				}
				else
				{
					Mensajes.Metodos.Save_Msg(this, Query.MSG_Error, "ListKey");
					this.MsgError = Query.MSG_Error;
					return false;
				}
			}
			catch (Exception e)
			{
				Mensajes.Metodos.Save_Msg(this, e.Message, "ListKey");
				this.MsgError = e.Message;
				return false;
			}
		}

	}
}
