/*
 * Reads rows of AF_Sub_Tipos with TQuery on the base transaction's connection and maps each one to
 * a TREG_SubTipoActivo. Lista_Web lists the subtypes of the company and id_tipo held in Cols.
 * Listar loads every subtype of pParam.Empresa into _Data and ColsList. ListKey fetches one
 * subtype by the id_empresa and id_sub_tipo in Cols. Failures are logged with Save_Msg and copied
 * to MsgError, but only Listar and ListKey catch exceptions. Record_Col rewrites Cols for every
 * row it maps.
 */
using WELVAVEX.AccesoTablas;
using WELVAVEX.Mensajes;
using System;
using System.Collections.Generic;
using System.Data;

namespace WELVAVEX.ActivosFijos
{
	public class TSubTipoActivo : TManagerTable
	{
		public TREG_SubTipoActivo Cols { get; set; }
		public List<TREG_SubTipoActivo> ColsList { get; set; }

		public TSubTipoActivo(Acceso_Generico pConexion) : base(pConexion)
		{
			this.Cols = new TREG_SubTipoActivo();
			this.ColsList = new List<TREG_SubTipoActivo>();
			this.MsgError = "";
		}

		/// <summary>
		/// The filters come from Cols.id_empresa and Cols.id_tipo, so Cols must be set first.
		/// Record_Col overwrites Cols, so afterwards Cols is the last row, whose id_empresa and
		/// id_tipo still equal the filter values, and a repeat call runs the same query. When no
		/// rows come back, Cols is unchanged.
		/// </summary>
		public List<TREG_SubTipoActivo> Lista_Web()
		{
			ColsList = new List<TREG_SubTipoActivo>();
			TQuery Query = new TQuery(this._Transaccion.Conexion);

			Query.Selected(new TField("A", "id_empresa"));
			Query.Selected(new TField("A", "id_sub_tipo"));
			Query.Selected(new TField("A", "des_subtipo"));
			Query.Selected(new TField("A", "id_tipo"));

			Query.From(new TFrom("AF_Sub_Tipos", "A", true));

			Query.Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TValue(this.Cols.id_empresa));
			Query.Where(new TField("A", "id_tipo"), OperadoresFiltros.Igual, new TValue(this.Cols.id_tipo));

			Query.OrdenBy(new TField("A", "id_sub_tipo"), TipoOrden.Ascending);

			// If Open fails, the method returns an empty ColsList and records the message.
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

		/// <summary>
		/// Uses only pParam.Empresa and orders by id_sub_tipo. An empty result returns false with
		/// "No hay datos por mostrar" in MsgError and is not logged.
		/// </summary>
		public bool Listar(ParamFilter pParam)
		{
			try
			{
				TQuery Query = new TQuery(this._Transaccion.Conexion);

				Query.Selected(new TField("A", "id_empresa"));
				Query.Selected(new TField("A", "id_sub_tipo"));
				Query.Selected(new TField("A", "des_subtipo"));
				Query.Selected(new TField("A", "id_tipo"));

				Query.From(new TFrom("AF_Sub_Tipos", "A", true));
				Query.Where(new TField("A", "id_empresa"), OperadoresFiltros.Igual, new TValue(pParam.Empresa));
				Query.OrdenBy("A", "id_sub_tipo", TipoOrden.Ascending);


				if (Query.Open())
				{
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
			ColsList = new List<TREG_SubTipoActivo>();
			foreach (System.Data.DataRow Item in this._Data.Tables[0].Rows)
			{
				ColsList.Add(Record_Col(Item));
			}
		}

		/// <summary>
		/// Maps only the first row of _Data.Tables[0], so it is reached only after a query that
		/// returned at least one row.
		/// </summary>
		private void Record_Load()
		{
			this.Cols = Record_Col(this._Data.Tables[0].Rows[0]);
		}

		private TREG_SubTipoActivo Record_Col(System.Data.DataRow pItem)
		{
			this.Cols = new TREG_SubTipoActivo();
			this.Cols.id_sub_tipo = pItem.Field<int>("id_sub_tipo");
			this.Cols.id_tipo = pItem.Field<int>("id_tipo");
			this.Cols.id_empresa = pItem.Field<int>("id_empresa");
			this.Cols.des_subtipo = pItem.Field<string>("des_subtipo");

			return this.Cols;
		}

		/// <summary>
		/// The key is id_empresa plus id_sub_tipo, and id_tipo in Cols is not used. On success all
		/// of Cols, id_tipo included, is replaced from the row found.
		/// </summary>
		public bool ListKey()
		{
			try
			{
				TQuery Query = new TQuery(this._Transaccion.Conexion);

				Query.Selected(new TField("A", "id_empresa"));
				Query.Selected(new TField("A", "id_sub_tipo"));
				Query.Selected(new TField("A", "des_subtipo"));
				Query.Selected(new TField("A", "id_tipo"));

				Query.From(new TFrom("AF_Sub_Tipos", "A", true));
				Query.Where(new TField("A", "Id_Empresa"), OperadoresFiltros.Igual, new TValue(this.Cols.id_empresa));
				Query.Where(new TField("A", "id_sub_tipo"), OperadoresFiltros.Igual, new TValue(this.Cols.id_sub_tipo));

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
