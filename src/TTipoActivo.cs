/*
 * Reads rows of AF_Tipos with TQuery on the base transaction's connection and maps each to a
 * TREG_TipoActivo. Lista_Web returns the tipos of the company and Id_Clase held in Cols. Listar
 * loads all tipos of pParam.Empresa into _Data and ColsList. ListKey loads one tipo by the
 * Id_Empresa and Id_Tipo in Cols. Errors go to Save_Msg and MsgError, and exceptions are caught
 * only in Listar and ListKey.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;
using System;
using System.Collections.Generic;
using System.Data;

namespace WELVAVEX.ActivosFijos
{
	public class TTipoActivo : TManagerTable
	{
		public TREG_TipoActivo Cols { get; set; }
		public List<TREG_TipoActivo> ColsList { get; set; }

		public TTipoActivo(Acceso_Generico pConexion) : base(pConexion)
		{
			this.Cols = new TREG_TipoActivo();
			this.ColsList = new List<TREG_TipoActivo>();
			this.MsgError = "";
		}

		/// <summary>
		/// Cols must carry Id_Empresa and Id_Clase before the call. Example: with Id_Empresa 1,
		/// Id_Clase 3 and rows for tipos 2 and 5, the result holds 2 then 5. Cols ends as the tipo
		/// 5 record, which still has Id_Empresa 1 and Id_Clase 3.
		/// </summary>
		public List<TREG_TipoActivo> Lista_Web()
		{
			ColsList = new List<TREG_TipoActivo>();
			TQuery Query = new TQuery(this._Transaccion.Conexion);

			Query.Selected(new TField("A", "Id_Empresa"));
			Query.Selected(new TField("A", "Id_Tipo"));
			Query.Selected(new TField("A", "Des_Tipo"));
			Query.Selected(new TField("A", "Id_Clase"));

			Query.From(new TFrom("AF_Tipos", "A", true));

			Query.Where(new TField("A", "Id_Empresa"), OperadoresFiltros.Igual, new TValue(this.Cols.Id_Empresa));
			Query.Where(new TField("A", "Id_Clase"), OperadoresFiltros.Igual, new TValue(this.Cols.Id_Clase));

			Query.OrdenBy(new TField("A", "Id_Tipo"), TipoOrden.Ascending);

			// When Open fails, ColsList is returned empty and the failure is logged.
			if (Query.Open())
			{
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

		public bool Listar(ParamFilter pParam)
		{
			try
			{
				TQuery Query = new TQuery(this._Transaccion.Conexion);

				Query.Selected(new TField("A", "Id_Empresa"));
				Query.Selected(new TField("A", "Id_Tipo"));
				Query.Selected(new TField("A", "Des_Tipo"));
				Query.Selected(new TField("A", "Id_Clase"));

				Query.From(new TFrom("AF_Tipos", "A", true));
				Query.Where(new TField("A", "Id_Empresa"), OperadoresFiltros.Igual, new TValue(pParam.Empresa));
				Query.OrdenBy("A", "Id_Tipo", TipoOrden.Ascending);


				if (Query.Open())
				{
					// Zero rows leaves ColsList and _Data as they were, and the empty result is
					// reported only through MsgError.
					if (Query.RowCount > 0)
					{
						this._Eof = false;
						this.Clear();
						_Data.Tables.Add(Query.Data);
						Record_Load_List();
						return true;
					}
					else
					{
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
			ColsList = new List<TREG_TipoActivo>();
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
		/// Each call allocates a new record and assigns it to Cols before returning it. List items
		/// are therefore distinct objects, but Cols ends up as the most recently mapped row.
		/// </summary>
		private TREG_TipoActivo Record_Col(System.Data.DataRow pItem)
		{
			this.Cols = new TREG_TipoActivo();
			this.Cols.Id_Tipo = pItem.Field<int>("Id_Tipo");
			this.Cols.Id_Clase = pItem.Field<int>("Id_Clase");
			this.Cols.Id_Empresa = pItem.Field<int>("Id_Empresa");
			this.Cols.Des_tipo = pItem.Field<string>("Des_tipo");

			return this.Cols;
		}

		/// <summary>
		/// Requires Cols.Id_Empresa and Cols.Id_Tipo. If no row matches, Cols keeps these inputs,
		/// and MsgError and Save_Msg both get "No se encontró el registro".
		/// </summary>
		public bool ListKey()
		{
			try
			{
				TQuery Query = new TQuery(this._Transaccion.Conexion);

				Query.Selected(new TField("A", "Id_Empresa"));
				Query.Selected(new TField("A", "Id_Tipo"));
				Query.Selected(new TField("A", "Des_Tipo"));
				Query.Selected(new TField("A", "Id_Clase"));

				Query.From(new TFrom("AF_Tipos", "A", true));
				Query.Where(new TField("A", "Id_Empresa"), OperadoresFiltros.Igual, new TValue(this.Cols.Id_Empresa));
				Query.Where(new TField("A", "Id_Tipo"), OperadoresFiltros.Igual, new TValue(this.Cols.Id_Tipo));


				if (Query.Open())
				{
					if (Query.RowCount > 0)
					{
						this._Eof = false;
						this.Clear();
						_Data.Tables.Add(Query.Data);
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
